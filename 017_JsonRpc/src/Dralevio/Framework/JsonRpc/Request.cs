/*
 * JSON-RPC request envelope with its version fixed at "2.0". NextId draws ids from a randomly
 * seeded counter advanced with Interlocked.Increment, so concurrent callers get distinct ids.
 */
using System.Threading;

namespace Dralevio.Framework.JsonRpc
{
    public class Request
    {
        private static int currentId = new System.Random().Next();
        public string Jsonrpc { get { return "2.0"; } set { } }
        public static int NextId => Interlocked.Increment(ref currentId);
        public string Method { get; set; }
        public object Params { get; set; }
        public int Id { get; set; }

        public override string ToString() => this.Method;
    }
}
