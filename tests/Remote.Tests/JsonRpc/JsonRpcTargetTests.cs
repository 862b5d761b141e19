using System;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Serialization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Remote.Tests.JsonRpc
{
    // JsonRpcTarget answers the server's calls through an RpcProcessorBase, as 007's ConnectionJobHost adds it.
    public class JsonRpcTargetTests
    {
        public class Sum : ResponseResult
        {
            public int Value { get; set; }
        }

        public class Point
        {
            public int X { get; set; }
        }

        public class MathProcessor : RpcProcessorBase
        {
            public MathProcessor(MessageContext context) : base(context) { }

            [RpcCallableMethod]
            public Task<Sum> Add(int a, Point b) => Task.FromResult(new Sum { Value = a + b.X });

            [RpcCallableMethod]
            public async Task<Sum> Fail(string why)
            {
                await Task.Yield();
                throw why == "arg" ? new ArgumentException("bad arg") : new InvalidOperationException("outer", new Exception("inner"));
            }
        }

        internal static readonly ITextSerializer Text = NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false);

        internal static JsonRpcTarget CreateTarget()
        {
            var target = new JsonRpcTarget(Text);
            target.Add("math", (security, message) => new MathProcessor(message));
            return target;
        }

        private static Task<Response> CallAsync(string method, params object[] args)
        {
            var content = Text.Serialize(new Request { Id = 11, Method = method, Params = args });
            var request = JsonRpcTarget.CreateDeserializer(Text)(new MessageContent { Body = content });
            var security = new SecurityContext(LoggerFactory.Default);
            return CreateTarget().HandleAsync(security, new MessageContext { Context = security }, request, CancellationToken.None);
        }

        [Fact]
        public async Task MethodWithTheMatchingParameterCountRunsWithConvertedParameters()
        {
            var response = await CallAsync("math", 2, new { x = 40 });

            Assert.Null(response.Error);
            Assert.Equal(11, response.Id);
            Assert.Equal(42, Assert.IsType<Sum>(response.GetResult()).Value);
            var json = JObject.Parse(JsonRpcTarget.CreateSerializer(Text)(response));
            Assert.Equal((42, "2.0"), ((int)json["result"]["value"], (string)json["jsonrpc"]));
        }

        [Fact]
        public async Task FaultsBecomeJsonRpcErrors()
        {
            Assert.Equal((ErrorType.MethodNotFound, "nothing"), Code(await CallAsync("nothing")));
            Assert.Equal((ErrorType.InvalidParams, "bad arg"), Code(await CallAsync("math", "arg")));
            Assert.Equal((ErrorType.InternalError, "outer --> inner"), Code(await CallAsync("math", "other")));
        }

        private static (ErrorType, string) Code(Response response) => (response.Error.Code, response.Error.Message);
    }
}
