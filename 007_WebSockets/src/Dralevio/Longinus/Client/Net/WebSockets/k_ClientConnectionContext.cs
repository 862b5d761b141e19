using System;

namespace Dralevio.Longinus.Client.Net.WebSockets
{
   /// <summary>
   /// Per-connection objects kept by type for the commands sent over it.
   /// </summary>
   internal sealed class k_ClientConnectionContext : IClientConnectionContext
   {
      private readonly System.Collections.Concurrent.ConcurrentDictionary<Type, object> m_Contexts = new System.Collections.Concurrent.ConcurrentDictionary<Type, object>();

      public bool RemoveContext(Type ak_RelatedType) => m_Contexts.TryRemove(ak_RelatedType, out _);

      public bool TryAddContext(Type ak_RelatedType, object ak_Object) => m_Contexts.TryAdd(ak_RelatedType, ak_Object);

      public bool TryGetContext(Type ak_RelatedType, out object ak_Object) => m_Contexts.TryGetValue(ak_RelatedType, out ak_Object);
   }
}
