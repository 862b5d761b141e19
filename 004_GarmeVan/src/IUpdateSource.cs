internal interface IUpdateSource
{
    IUpdateTask GetStep();
}
