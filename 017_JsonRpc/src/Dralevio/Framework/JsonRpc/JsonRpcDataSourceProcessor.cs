/*
 * Adapts the generic data-source processor to JSON-RPC. Outgoing data becomes a Request whose
 * method is the source's target and whose params come from the collector. Incoming replies are
 * read as Response<T> over the source's result type. A reply carrying an error becomes a
 * JsonRpcTargetException instead of a result; otherwise its result is cast to TResult. Target,
 * address and hint are read straight off the source and the collector.
 */
using System;
using System.Threading.Tasks;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.JsonRpc
{
	public class JsonRpcDataSourceProcessor<TData, TResult> : DataSourceProcessor<TData, TResult>
		where TData : IDataCollector
		where TResult : ResponseResult
	{
		public JsonRpcDataSourceProcessor(ILoggerFactory loggerFactory, IDataSourceMessageBus bus, ITextSerializer dataSerializer, ISendingPolicy reconnectionPolicy, TaskScheduler scheduler)
			: base(StringPool.GetString(1697692967), loggerFactory, bus, dataSerializer, reconnectionPolicy, scheduler)
		{
		}

		public JsonRpcDataSourceProcessor(ILogger logger, IDataSourceMessageBus bus, ITextSerializer dataSerializer, ISendingPolicy reconnectionPolicy, TaskScheduler scheduler)
			: base(logger, bus, dataSerializer, reconnectionPolicy, scheduler)
		{
		}

		protected override object TransformToMessageRequestContentObject(IDataSource<TData, TResult> source, TData sourceData)
		{
			Requires.NotNull(source, StringPool.GetString(1697693011));

			// Id comes from Request.NextId; Params is whatever the collector's GetData returns,
			// such as the object array built by ArrayDataCollector.
			return new Request
			{
				Id = Request.NextId,
				Method = source.Target,
				Params = sourceData.GetData()
			};
		}

		protected override Type GetMessageResponseContentType(IDataSource<TData, TResult> source)
		{
			// The closed generic type tells the serializer what to build: a source whose result
			// type is CountResponseResult yields Response<CountResponseResult>.
			return typeof(Response<>).MakeGenericType(source.GetResultType());
		}

		protected override bool TryTransformToDataResultObject(IDataSource<TData, TResult> source, object result, out TargetException ex, out TResult dataResult)
		{
			Requires.NotNull(source, StringPool.GetString(1697693011));
			Requires.NotNull(result, StringPool.GetString(1697693038));

			// Assumes the deserialized object is a Response; any other type throws
			// InvalidCastException.
			var response = (Response)result;
			if (response.Error != null)
			{
				dataResult = default;
				ex = new JsonRpcTargetException(source.Target, response.Error.Message, response.Error.Code, response.Error.Data);
			}
			else
			{
				dataResult = (TResult)response.GetResult();
				ex = null;
			}

			// True exactly when no error was present, which is also when dataResult was filled.
			return ex == null;
		}

		protected override string GetMessageTarget(IDataSource<TData, TResult> source)
		{
			Requires.NotNull(source, StringPool.GetString(1697693011));
			return source.Target;
		}

		protected override string GetMessageAddress(IDataSource<TData, TResult> source)
		{
			Requires.NotNull(source, StringPool.GetString(1697693011));
			return source.Address;
		}

		protected override string GetMessageHint(TData data)
		{
			return data.Description;
		}
	}
}
