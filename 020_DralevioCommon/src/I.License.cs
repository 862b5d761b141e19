/*
 * Read-only license data: a key string and a customer name.
 */
namespace Dralevio.Common
{
  public interface ILicense
  {
    string Key { get; }
    string CustomerName { get; }
  }
}
