internal interface IUpdateSequence<T> : IUpdateSource

{
    IUpdateStep<T> GetEnumerator();
}
