using Dralevio.Framework.Net.Messaging;

namespace Dralevio.Framework.Net.DataSources {
  // Channel of the data sources: MessageRequest to MessageResponse.
  public interface IDataSourceMessageBus : IDataSourceBus<MessageRequest, MessageResponse> {
  }
}
