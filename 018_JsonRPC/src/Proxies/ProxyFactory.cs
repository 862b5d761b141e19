using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Castle.DynamicProxy;

// The generated proxies implement internal RPC interfaces (IImplicitRPCCancellationTokenSource).
[assembly: InternalsVisibleTo("DynamicProxyGenAssembly2")]

namespace JsonRPC.Proxies {
    /// <summary>
    /// Creates the typed client proxies: every member of the proxy forwards to <see cref="ProxyHandler{T}"/>.
    /// </summary>
    public class ProxyFactory : IAuxiliaryModule, IProxyFactory {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public T CreateProxy<T>(MessageClient client, string instanceId) where T : class {
            var handler = new ProxyHandler<T>();
            handler.Initialize(client, instanceId);

            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), new[] { typeof(IRPCProxy) }, new Interceptor<T>(handler));
        }

        public object CreateProxy(Type T, MessageClient client, string instanceId) {
            var method = typeof(ProxyFactory).GetMethods().First(m => m.Name == nameof(CreateProxy) && m.IsGenericMethodDefinition);

            try {
                return method.MakeGenericMethod(T).Invoke(this, new object[] { client, instanceId });
            } catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null) {
                throw ex.InnerException;
            }
        }

        private class Interceptor<T> : IInterceptor where T : class {
            private readonly ProxyHandler<T> handler;

            public Interceptor(ProxyHandler<T> handler) {
                this.handler = handler;
            }

            public void Intercept(IInvocation invocation) {
                var method = invocation.Method;
                var result = handler.Invoke(method.Name, method.DeclaringType.AssemblyQualifiedName, invocation.Arguments);

                if (result == null && method.ReturnType.IsValueType && method.ReturnType != typeof(void))
                    result = Activator.CreateInstance(method.ReturnType);

                invocation.ReturnValue = result;
            }
        }
    }
}
