using System.Collections.Generic;

namespace Dralevio.Longinus.Client.WmiExtension
{
    /// <summary>
    /// A WMI-like class that the client computes itself: the query it answers, the properties asked for, its instances
    /// and the value of a property of an instance.
    /// </summary>
    public abstract class k_WmiExtensionBase
    {
        public string Query { get; set; }

        public List<string> PropertyNames { get; } = new List<string>();

        public virtual int InstanceCount => 1;

        /// <summary>Drops what the extension has read, so that the next query reads anew.</summary>
        protected virtual void Clear()
        {
        }

        protected abstract object GetValue(int instanceNr, string propName);
    }
}
