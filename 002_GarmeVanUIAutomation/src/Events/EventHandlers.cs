using Interop.UIAutomationClient;
using GarmeVan.UIAutomation.Enums;

namespace GarmeVan.UIAutomation.Events
{
    public delegate void FocusChangedEventHandler(UIAutomationElement element, bool force);

    public delegate void StructureChangedEventHandler(UIAutomationElement sender);

    public delegate void ElementIsAliveChangedEventHandler(UIAutomationElement element);

    public delegate void LiveAreaChangedEventHandler(UIAutomationElement sender, LiveSetting liveSetting);

    public delegate void UIElementPropertyChangedEventHandler(UIAutomationElement sender, PropertyIds propertyId, object value);
}
