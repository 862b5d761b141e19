/*
 * Produces a named ILogger from a single Create call.
 */
namespace Dralevio.Framework.Diagnostic {
  public interface ILoggerFactory {
    ILogger Create(string name);
  }
}
