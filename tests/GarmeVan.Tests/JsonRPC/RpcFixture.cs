using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.JsonRPC
{
    public delegate void ChangedHandler(string value);

    [RPC("calc")]
    public interface ICalc
    {
        [RPC] int Add(int a, int b);
        [RPC] string Label { get; set; }
        [RPC] event ChangedHandler Changed;
        [RPC] void Raise(string value);
        [RPC] Task<int> SquareAsync(int x);
        [RPC] void Fail(string message);
        [RPC] Task FailAsync(string message);
        [RPC] void Check(string value);
        [RPC] INumbers Numbers(int count);
        [RPC] Task<bool> WaitForCancel(CancellationToken token);
    }

    [RPC("numbers")]
    public interface INumbers : IStreamableResult<int>
    {
    }

    public class Numbers : StreamableResult<int>, INumbers
    {
        public Numbers(int count) : base(Enumerable.Range(0, count).ToArray()) { }
    }

    public class Calc : ICalc
    {
        public readonly List<Numbers> Handed = new List<Numbers>();
        public int Add(int a, int b) => a + b;
        public string Label { get; set; }
        public event ChangedHandler Changed;
        public void Raise(string value) => Changed?.Invoke(value);
        public async Task<int> SquareAsync(int x) { await Task.Delay(10); return x * x; }
        public void Fail(string message) => throw new InvalidOperationException(message);
        public Task FailAsync(string message) => Task.Run(() => Fail(message));
        public void Check(string value) { if (value == null) throw new ArgumentNullException(nameof(value)); }
        public INumbers Numbers(int count) { var n = new Numbers(count); lock (Handed) Handed.Add(n); return n; }
        public Task<bool> WaitForCancel(CancellationToken token) => Task.Run(() => token.WaitHandle.WaitOne(5000));
    }

    /// <summary>A MessageServer over NetPipeServer serving <see cref="Calc"/> and a MessageClient over NetPipeClient, as the processes join them.</summary>
    public sealed class RpcFixture : IDisposable
    {
        public readonly Calc Calc = new Calc();
        public readonly MessageServer Server;
        public readonly MessageClient Client;

        public RpcFixture()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            Server = NetPipeServer.MessageServer(name);
            Server.Handler.RegisterInstance(Calc);
            Server.Start();
            Client = NetPipeClient.MessageClient(name, "tests");
            Assert.True(Client.Start(5000, failEarlyWhenNoServerExists: true));
        }

        public ICalc Proxy => Client.GetProxy<ICalc>();

        public static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public void Dispose()
        {
            Client.Dispose();
            Server.Dispose();
        }
    }
}
