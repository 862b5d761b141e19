internal interface ICompletable

{
    void Complete();
}
