/*
 * Names a message target through its single Target string property.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.Messaging.Targets {
  public interface ITarget {
    string Target { get; }
  }
}
