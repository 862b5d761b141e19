/*
 * Contract for renting arrays of at least a given length and returning them, optionally cleared.
 */
namespace Dralevio.Framework.Buffers {
  public interface IArrayPool<T> {
    T[] Rent(int minimumLength);
    void Return(T[] array, bool clearArray = false);
  }
}
