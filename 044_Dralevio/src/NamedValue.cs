/// <summary>
/// Holds a value that belongs to a pair of names.
/// </summary>
/// <typeparam name="T">The value type.</typeparam>
internal sealed class NamedValue<T>
{
    private readonly string _functionName;
    private readonly string _libraryName;
    private T _value;
    private bool _needsLoad;

    /// <summary>
    /// Initializes a new instance of the <see cref="NamedValue{T}"/> class.
    /// </summary>
    /// <param name="functionName">The first name.</param>
    /// <param name="libraryName">The second name.</param>
    public NamedValue(string functionName, string libraryName)
    {
        _functionName = functionName;
        _libraryName = libraryName;
        _needsLoad = true;
    }

    /// <summary>The delegate of the native function, created on the first call and kept for later calls.</summary>
    public T GetFunction()
    {
        if (_needsLoad)
        {
            _value = DelegateFactory.CreatePInvokeDelegate<T>(_functionName, _libraryName);
            _needsLoad = false;
        }
        return _value;
    }
}
