/*
 * Runs each call made on a proxy for interface T and turns it into a message to the remote
 * instance. Initialize must run first: it loads the cached member table for T and fixes the
 * instance id. Invoke answers a few members locally and otherwise looks the member name up. It
 * then sends a method call, property get or set, or event add or remove under the name
 * "instanceId.member". Delegate arguments become registered callback ids, and Task-returning
 * methods get a one-time callback that completes the returned task.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JsonRPC.Exceptions;

namespace JsonRPC.Proxies {
    public class ProxyHandler<T> where T : class {
        private string instanceId;

        private ProxyMethodMemberInfoStorage memberInfos;
        private MessageClient messageClient;

        public void Initialize(MessageClient messageClient, string instanceId) {
            this.messageClient = messageClient;

            var realType = typeof(T);

            this.memberInfos = ProxyMethodMemberInfoStorage.GetStorageForType(realType);

            // Element types need an explicit id; other types accept only none or their own prefix,
            // so for a prefix of "Svc" both null and "Svc" give the id "Svc".
            if (this.memberInfos.RPCTypeInfo.IsElement) {
                // Note: InstanceId is required
                if (instanceId == null) {
                    throw new ArgumentException("InstanceId must be provided.", nameof(instanceId));
                }
            } else {
                // Note: Either InstanceId of target type or none
                if (instanceId != null && instanceId != this.memberInfos.RPCTypeInfo.InstanceIdPrefix) {
                    throw new ArgumentException("InstanceId must not be be provided. Target type is a singleton like instance.", nameof(instanceId));
                }
            }

            this.instanceId = instanceId ?? this.memberInfos.RPCTypeInfo.InstanceIdPrefix;
        }

        public object Invoke(string methodName, string reflectedTypeAssemblyQualifiedName, object[] args) {
            // IRPCProxy members are answered locally without a round trip; matching on the
            // reflected type as well lets same-named members of T still go remote.
            if (methodName == "get_ServerAddress" && reflectedTypeAssemblyQualifiedName == typeof(IRPCProxy).AssemblyQualifiedName) {
                return this.messageClient.Connector.Address;
            }

            if (methodName == "get_InstanceId" && reflectedTypeAssemblyQualifiedName == typeof(IRPCProxy).AssemblyQualifiedName) {
                return this.instanceId;
            }

            // GetType is answered with T itself, whatever type it is reflected from.
            if (methodName == "GetType") {
                return typeof(T);
            }

            // The lookup either returns one of the three kinds below or throws, so the null result
            // is not reached here.
            var info = this.memberInfos.GetProxyMethodMemberInfo(methodName);
            object result = null;

            switch (info) {
                case ProxyMethodInfo methodInfo:
                    result = ProxyMethod(methodInfo, args);
                    break;
                case ProxyPropertyInfo propertyInfo:
                    result = ProxyProperty(propertyInfo, args);
                    break;
                case ProxyEventInfo eventInfo:
                    result = ProxyEvent(eventInfo, args);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Only reading the name is supported; assigning it throws.
        /// </summary>
        public string TypeName {
            get => typeof(T).FullName;
            set => throw new NotImplementedException();
        }

        private string GetCallName(ProxyMemberInfo info) {
            string memberName = info.Descriptor.MemberName;

            if (info is ProxyPropertyInfo propertyInfo) {
                memberName = propertyInfo.IsSet ? propertyInfo.PropertyDescriptor.MemberNameSetter : propertyInfo.PropertyDescriptor.MemberNameGetter;
            }

            // For an id of "calc-1" and a member name of "Add" the call name is "calc-1.Add";
            // properties use their getter or setter name instead.
            return this.instanceId + "." + memberName;
        }

        private object ProxyEvent(ProxyEventInfo info, object[] args) {
            var eventCallName = GetCallName(info);

            if (info.IsAdd) {
                // Event handlers stay registered until removed, so they are never one-time
                // callbacks.
                this.messageClient.RegisterCallback(eventCallName, args[0] as Delegate, isOneTimeCallback: false);
            } else {
                this.messageClient.UnregisterCallback(eventCallName, args[0] as Delegate);
                // Note: We will not send removing event handlers to server, otherwise we could make the server - client think that there are no registered callbacks (callback count is assumned to be client side)
            }

            return null;
        }

        private object ProxyProperty(ProxyPropertyInfo info, object[] args) {
            var propertyCallName = GetCallName(info);

            // A setter is sent without a return value, while a getter requests a value of the
            // property's type.
            if (info.IsSet) {
                this.messageClient.Send(propertyCallName, args);
                return null;
            }

            return this.messageClient.Request(info.PropertyInfo.PropertyType, propertyCallName, args);
        }

        private object ProxyMethod(ProxyMethodInfo info, object[] args) {
            var methodCallName = GetCallName(info);

            // Search for callbacks inside the parameters
            ParameterInfo[] parameterInfos = info.MethodInfo.GetParameters();
            // Delegates are replaced by callback ids in the caller's own argument array, so the
            // remote side receives ids; a parameter marked RPCDontUnregister gets a callback that
            // is not one-time.
            for (var i = 0; i < args.Length; i++) {
                var arg = args[i];
                if (arg != null && arg.GetType().IsSubclassOf(typeof(Delegate))) {
                    // Callback found.
                    var registerOnServer = parameterInfos[i].GetCustomAttribute<RPCDontUnregister>() == null;
                    var callbackId = this.messageClient.RegisterCallback((Delegate)args[i], isOneTimeCallback: registerOnServer);
                    args[i] = callbackId;
                }
            }

            var returnType = info.MethodInfo.ReturnType;

            // Void methods return null; the DontWait attribute chooses Notify over Send.
            if (returnType == typeof(void)) {
                if (info.UseNotify) {
                    this.messageClient.Notify(methodCallName, args);
                } else {
                    this.messageClient.Send(methodCallName, args);
                }

                return null;
            }

            if (typeof(Task).IsAssignableFrom(returnType)) {
                return ProxyTaskMethod(returnType: returnType, args: args, callName: methodCallName);
            }

            // Any other return type is requested with that type, and the reply becomes the call's
            // result.
            return this.messageClient.Request(returnType, methodCallName, args);
        }

        private object ProxyTaskMethod(Type returnType, object[] args, string callName) {
            MethodInfo generationMethod;
            // For Task<int> the argument int closes the generic generator; a plain Task uses the
            // object-typed one.
            if (returnType.IsGenericType) {
                generationMethod = typeof(ProxyHandler<T>).GetMethod(GenerateCallbackTaskGenericMethodName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
                generationMethod = generationMethod.MakeGenericMethod(returnType.GenericTypeArguments[0]);
            } else {
                generationMethod = typeof(ProxyHandler<T>).GetMethod(GenerateCallbackTaskMethodName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod);
            }

            object[] parameters = new object[] { this.messageClient, null };
            // Reflection writes the out parameter back into the array, which is how the completion
            // handler is obtained.
            object task = generationMethod.Invoke(null, parameters);
            Delegate handler = (Delegate)parameters[1];

            int callbackId = this.messageClient.RegisterCallback(handler, isOneTimeCallback: true);
            // The callback id goes first: args [5, "x"] with id 7 are sent as [7, 5, "x"].
            args = new object[] { callbackId }.Concat(args).ToArray();

            messageClient.Send(callName, args);

            // The task is returned at once and completes when the one-time callback runs.
            return task;
        }

        /// <summary>
        /// These members are looked up by name through the constants below, so the attribute keeps
        /// their names as written.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true)]
        private static Task<TResult> GenerateCallbackTaskGeneric<TResult>(MessageClient client, out TaskReturnEventHandler<TResult> handler) {
            return ProxyTaskCallbackHandlerData.ToTask(client, out handler);
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private const string GenerateCallbackTaskGenericMethodName = nameof(GenerateCallbackTaskGeneric);

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private static Task GenerateCallbackTask(MessageClient client, out TaskReturnEventHandler<object> handler) {
            return ProxyTaskCallbackHandlerData.ToTask(client, out handler);
        }

        [Obfuscation(Feature = "renaming", Exclude = true)]
        private const string GenerateCallbackTaskMethodName = nameof(GenerateCallbackTask);
    }
}
