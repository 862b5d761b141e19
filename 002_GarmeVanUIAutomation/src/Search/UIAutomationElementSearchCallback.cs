namespace GarmeVan.UIAutomation.Search
{
    public delegate UIAutomationElementSearchCallbackResult UIAutomationElementSearchCallback(UIAutomationElement element);

    public enum UIAutomationElementSearchCallbackResult
    {
        Continue,
        Take,
        Abort,
        // Found: the element sought (taken); Stop: the search ends without a result.
        Found = Take,
        Stop = Abort
    }
}
