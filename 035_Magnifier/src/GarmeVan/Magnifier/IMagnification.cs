/*
 * Declares the remotely callable contract for a screen magnifier. It has four settable properties
 * and a method that moves the lens to given coordinates, or to the cursor when they are omitted.
 * Each setting has a change event that carries the new value through the generic delegate.
 */
using System;
using JsonRPC;

namespace GarmeVan.Magnifier
{
    /// <summary>
    /// The handler receives only the new value, typed per event; the previous value is not passed.
    /// </summary>
    public delegate void MagnificationValueChangedEventHandler<T>(T newValue);
    
    [RPC("garmeVan.accessibility.magnification")]
    public interface IMagnification : IDisposable
    {
        [RPC] bool Enabled { get; set; }
        [RPC] float Factor { get; set; }
        [RPC] bool ShowWindow { get; set; }
        [RPC] int WindowSize { get; set; }
        [RPC(null, default(CacheType), true, false)]
        void FireMousePositionChanged(int? x = null, int? y = null);
        
        [RPC]
        event MagnificationValueChangedEventHandler<long> WindowHandleChanged;
        [RPC]
        event MagnificationValueChangedEventHandler<bool> EnabledChanged;
        [RPC]
        event MagnificationValueChangedEventHandler<float> FactorChanged;
        [RPC]
        event MagnificationValueChangedEventHandler<bool> ShowWindowChanged;
        [RPC]
        event MagnificationValueChangedEventHandler<int> WindowSizeChanged;
    }
}
