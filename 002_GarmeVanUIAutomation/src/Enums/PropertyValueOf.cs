namespace GarmeVan.UIAutomation.Enums
{
    // Which element of a ConditionContext gives a property condition its value.
    public enum PropertyValueOf
    {
        Start
    }
}
