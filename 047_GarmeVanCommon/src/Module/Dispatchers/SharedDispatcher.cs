/*
 * Each dispatcher gets instance data looked up or created by name and STA flag, handed over
 * through OnPostConstruction after the base constructor runs.
 */
namespace GarmeVan.Common.Module.Dispatchers {
  public class SharedDispatcher : SharedDispatcherBase<SharedDispatcherInstanceData> {
    public SharedDispatcher(string name, string? intendedUsage, bool isSTA)
      : base( intendedUsage ) {
      OnPostConstruction( SharedDispatcherInstanceData.GetOrCreateInstanceData( name, isSTA, this ) );
    }
  }
}
