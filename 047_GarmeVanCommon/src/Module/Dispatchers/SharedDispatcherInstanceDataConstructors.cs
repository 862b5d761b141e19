namespace GarmeVan.Common.Module.Dispatchers
{
    public partial class SharedDispatcherInstanceData
    {
        private SharedDispatcherInstanceData(string name, bool isSTA)
            : base(name, "SharedDispatcher " + name, isSTA)
        {
        }
    }

    public partial class SharedWindowDispatcherInstanceData
    {
        /// <summary>The window thread runs a WinForms message loop, so it is an STA thread.</summary>
        private SharedWindowDispatcherInstanceData(string name)
            : base(name, "SharedWindowDispatcher " + name, true)
        {
        }
    }
}
