internal enum PrintLimitKind
{
    Jobs,
    Pages,
    Unavailable
}

/// <summary>Which print limit was reached (or that printing is off) and its value, for <see cref="PrintJobMessageBox"/>.</summary>
internal sealed class PrintLimitInfo
{
    public PrintLimitKind Type { get; set; }

    public int Limit { get; set; }
}
