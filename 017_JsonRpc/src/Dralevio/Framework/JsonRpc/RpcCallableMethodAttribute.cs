/*
 * Marker attribute selecting which methods RpcProcessorBase.Process may invoke.
 */
using System;

namespace Dralevio.Framework.JsonRpc
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcCallableMethodAttribute : Attribute
    {
        public RpcCallableMethodAttribute() { }
    }
}
