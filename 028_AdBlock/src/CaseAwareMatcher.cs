/// <summary>
/// Base for URI matchers whose case-sensitivity flag is set by the constructor.
/// </summary>
internal abstract class CaseAwareMatcher : UriMatcher {
    public CaseAwareMatcher(bool ignoreCase) => this.IgnoreCase = ignoreCase;

    public bool IgnoreCase { get; private set; } = true;
}
