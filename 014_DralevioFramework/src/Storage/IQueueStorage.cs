namespace Dralevio.Framework.Storage
{

#region INCLUDED NAMESPACES
    using System.Collections.Generic;
#endregion

    /// <summary>
    /// A queue storage interface to provide a way to save and load queued items.
    /// </summary>
    public interface IQueueStorage<T>
    {
        void Einqueue(T item);
        IEnumerable<T> Peek(int maxCount, out int version);
        int Remove(int version);
        int Count { get; }
    }

    public interface IUnitStorage<TUnit>
    {
        TUnit Load();
        void Save(TUnit unitToSave);
    }
}
