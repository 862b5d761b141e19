/*
 * Two well-known set id strings, and a contract exposing one service of a reference type.
 */
namespace Dralevio.Common.Components
{
  public struct r_WellKnownSetId
  {
    public const string Null = "WellKnownSet::Null";
    public const string Undefined = "WellKnownSet::Undefined";
  }

  public interface IServiceSource<TService>
    where TService : class
  {
    TService Service { get; }
  }
}
