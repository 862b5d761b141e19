using JsonRPC;

namespace GarmeVan.Executer
{
    public delegate void ExecuterShouldExitEventHandler();

    /// <summary>The host side of an executer, served on <c>MessageServerNames.Executer(name)</c>.</summary>
    [RPC("garmeVan.executer")]
    public interface IExecuter
    {
        [RPC]
        event ExecuterShouldExitEventHandler ShouldExit;

        [RPC]
        void Exit();
    }
}
