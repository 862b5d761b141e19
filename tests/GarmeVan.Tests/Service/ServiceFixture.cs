using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using GarmeVan.Service;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using JsonRPC.Windows.NetPipes.Authorization;
using GarmeVan.Common.Module;
using Xunit;

namespace GarmeVan.Tests.Service
{
    /// <summary>
    /// The service process is entered through its Main first (no argument: ServiceBase.Run, which Mono leaves at once), so
    /// that the test domain has the service as its entry assembly as the process has. Then the service is built as OnStart builds it (InitContainer, InitMessageServer, MessageServer.Start) with a client on
    /// MessageServerNames.Service. SetEnvironmentForJsonRPC's authorizator is left out: it needs the client's pid from
    /// kernel32 (host's edge), so the pipe is served without one; and UserSessionManager's constructor lists the sessions
    /// through wtsapi32 (host's edge), so it is put in with an empty session list.
    /// </summary>
    internal sealed class ServiceFixture : IDisposable
    {
        public readonly GarmeVan.Service.Service Service = new GarmeVan.Service.Service();
        public readonly MessageClient Client = NetPipeClient.MessageClient(MessageServerNames.Service, "Tests");

        static ServiceFixture()
        {
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(GarmeVan.Service.Service).Assembly.Location);
        }

        public ServiceFixture()
        {
            Call("InitContainer");
            var container = Get<Container>("m_Container");
            container.RegisterInstance<IClientConnectionAuthorizator>(null, serviceKey: "ServiceClientAuthorizator");
            var sessions = (UserSessionManager)FormatterServices.GetUninitializedObject(typeof(UserSessionManager));
            typeof(UserSessionManager).GetField("_userInfosBySessionId", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(sessions, new Dictionary<uint, SessionInfo>());
            container.RegisterInstance(sessions);
            Call("InitMessageServer");
            Get<MessageServer>("m_MessageServer").Start();
            Assert.True(Client.Start(10000));
        }

        public T Proxy<T>() where T : class => Client.GetProxy<T>();

        public T Resolve<T>(object serviceKey = null) => Get<Container>("m_Container").Resolve<T>(serviceKey);

        private void Call(string method) =>
            typeof(GarmeVan.Service.Service).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Service, null);

        private T Get<T>(string field) =>
            (T)typeof(GarmeVan.Service.Service).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Service);

        public void Dispose()
        {
            Client.Dispose();
            Get<Container>("m_Container").Dispose();
        }
    }
}
