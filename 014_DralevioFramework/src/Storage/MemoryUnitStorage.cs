/*
 * Keeps a single object in memory, and Load returns whatever was last saved. The constructor
 * requires a non-null initial value, but Save accepts null.
 */
namespace Dralevio.Framework.Storage
{
    public class MemoryUnitStorage<T> : IUnitStorage<T> where T : class
    {
        private T _data;

        public MemoryUnitStorage(T data)
        {
            Microsoft.Requires.NotNull(data, nameof(data));

            _data = data;
        }

        public T Load()             => _data;
        public void Save(T unitToSave) => _data = unitToSave;
    }
}
