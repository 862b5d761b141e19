using Dralevio.Framework.Net.DataSources;

namespace Dralevio.Framework.Net.Messaging {
  public interface IMessageBus : IBus<MessageRequest, MessageResponse>, IDataSourceMessageBus {
  }
}
