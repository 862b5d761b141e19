/// <summary>
/// Sequences hand out cursors that step with Advance, restart with Reset, and expose Current; typed
/// variants return T.
/// </summary>
interface ISequence
{
    ISequenceCursor GetCursor();
}
interface ISequenceCursor
{
    object Current { get; }
    bool Advance();

    void Reset();
}

interface ITypedSequenceCursor<T> : ISequenceCursor, IInternalContract
{
    new T Current { get; }
}

interface ITypedSequence<T> : ISequence
{
    ITypedSequenceCursor<T> GetEnumerator();
}
