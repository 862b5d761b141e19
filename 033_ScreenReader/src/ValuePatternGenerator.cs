// The value of the Value pattern, when the element has that pattern.
internal sealed class ValuePatternGenerator : PatternGenerator<object>
{
    public ValuePatternGenerator(PatternGenerator<object>.GeneratorSettings settings) : base(settings)
    {
    }
}
