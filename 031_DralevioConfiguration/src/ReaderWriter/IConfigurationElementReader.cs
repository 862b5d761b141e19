using System;

namespace Dralevio.Configuration.ReaderWriter
{
    /// <summary>
    /// A cursor over configuration nodes: after Open (or Reset) it stands on the root element;
    /// MoveToNext steps in document order (attributes, then children, then the end node);
    /// Skip steps over the current node and its children.
    /// </summary>
    public interface IConfigurationElementReader : IDisposable
    {
        void Open();
        void Close();
        bool Reset();
        bool MoveToNext();
        bool Skip();
        bool MoveTo(string as_SymbolicPath);
        string Name { get; }
        e_ConfigurationNodeType Type { get; }
        bool TryReadValue(Type ak_Type, ref object ak_Object);
    }
}
