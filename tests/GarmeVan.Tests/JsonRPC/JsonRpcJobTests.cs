using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Exceptions;
using Xunit;

namespace GarmeVan.Tests.JsonRPC
{
    public class JsonRpcJobTests
    {
        [Fact] // Server publishes an [RPC] object over a pipe, a client calls it through a proxy
        public void ProxyCallsMethodPropertyEventAndTaskOverNamedPipe()
        {
            using (var rpc = new RpcFixture())
            {
                var calc = rpc.Proxy;
                Assert.Equal(5, calc.Add(2, 3));

                calc.Label = "kiosk";
                Assert.Equal("kiosk", rpc.Calc.Label);
                Assert.Equal("kiosk", calc.Label);

                var received = new BlockingCollection<string>();
                calc.Changed += v => received.Add(v);
                calc.Raise("hello");
                Assert.True(received.TryTake(out var value, 5000));
                Assert.Equal("hello", value);

                Assert.True(calc.SquareAsync(7).Wait(5000));
                Assert.Equal(49, calc.SquareAsync(7).Result);
            }
        }

        [Fact] // A handed-out result pages its values and is freed when its client disconnects
        public void StreamableResultPagesAndDiesWithItsClient()
        {
            using (var rpc = new RpcFixture())
            {
                var numbers = rpc.Proxy.Numbers(5);
                Assert.Equal(new[] { 0, 1 }, numbers.Next(2));
                Assert.Equal(3, numbers.Remaining);
                Assert.Equal(new[] { 2, 3, 4 }, numbers.NextAsync(10).Result);

                var served = rpc.Calc.Handed[0];
                Assert.False(served.IsDestroyed);
                rpc.Client.Dispose();
                RpcFixture.WaitUntil(() => served.IsDestroyed);
            }
        }

        [Fact] // A server exception comes back to the caller with its type and message
        public void ServerExceptionIsRethrownAtCaller()
        {
            using (var rpc = new RpcFixture())
            {
                var ex = Assert.Throws<InvalidOperationException>(() => rpc.Proxy.Fail("boom"));
                Assert.Equal("boom", ex.Message);

                var failed = Assert.Throws<AggregateException>(() => rpc.Proxy.FailAsync("late").Wait(5000)).InnerException;
                Assert.IsType<InvalidOperationException>(failed);
                Assert.Contains("GarmeVan.Tests.JsonRPC.Calc", failed.StackTrace);

                var invalid = Assert.Throws<InvalidParamsRPCException>(() => rpc.Proxy.Check(null));
                Assert.Equal((int)global::JsonRPC.Messages.Client.Error.ErrorCode.InvalidParams, invalid.Error.Code);
            }
        }
    }
}
