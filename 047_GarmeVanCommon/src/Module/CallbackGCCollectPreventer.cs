using System.Collections.Generic;

namespace GarmeVan.Common.Module {

  /// <summary>
  /// Static class to prevent a callback from being garbage collected.
  /// This is necessary e.g. for JSON RPC which does not hold a strong reference to non-static callbacks.
  /// </summary>
  public static class CallbackGCCollectPreventer<T> {
    private static readonly List<T> references = new List<T>();
    private static readonly object  syncObject = new object();


    public static T PreventGCCollect(T callback) {
      lock ( syncObject ) {
        references.Add( callback );
      }

      return callback;
    }
  }
}
