/*
 * Holds a single public Type string and implements no interface.
 */
namespace GarmeVan.Modules.RemoteControl.Messages
{
    public class UnknownMessage
    {
        public string Type;
    }
}
