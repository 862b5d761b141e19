/*
 * Holds one action's type and a delay value, both changeable after construction.
 */
namespace GarmeVan.Common.Services
{
    public class Action
    {
        public Action(ActionType type, int delay)
        {
            this.Type = type;
            this.Delay = delay;
        }

        public ActionType Type { get; set; }

        public int Delay { get; set; }
    }
}
