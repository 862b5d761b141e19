/*
 * Registers data sources whose data and result types match the registry's.
 */
namespace Dralevio.Framework.Net.DataSources {
  using Dralevio.Framework.Net.Messaging;

  public interface IDataSourceRegistry<TData, TResult> {
    void Register(IDataSource<TData, TResult> packetSource);
  }
}
