namespace Dralevio.Framework.Net.DataSources {
  // Defines channel for packet data, DataSource-to-Router
  public interface IDataSource<T, TResult> : IDataSource {
    bool TryGetData(out T data);

    void DataProcessed(TResult resultData);
  }
}
