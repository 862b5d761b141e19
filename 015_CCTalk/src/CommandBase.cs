namespace CCTalk;

/// <summary>
///     Base class for <see cref="Command{THeaderType}"/>.
/// </summary>
/// <typeparam name="THeaderType">
///     The type of the command header byte - either an <see cref="AdministrativeCommand"/> or a <see cref="byte"/>.
/// </typeparam>
public abstract class CommandBase<THeaderType>
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="CommandBase{THeaderType}"/> class.
    /// </summary>
    protected CommandBase(THeaderType header)
    {
        Header = header;
    }

    /// <summary>
    ///     Gets the command-and-response byte.
    /// </summary>
    protected readonly THeaderType Header;
}
