using Microsoft.CSharp.RuntimeBinder;
using Dralevio.Framework;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Messaging.Targets;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Processing;
using Dralevio.Framework.Serialization;
using Dralevio.Framework.Threading;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets;
using Dralevio.Longinus.Common;
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unity;
using Unity.Lifetime;

internal sealed class ConnectionJobHost : ClientSession
{
    ///////////////////////////////////////////////////////////////////////

    private static LimitedConcurrencyLevelTaskScheduler _taskScheduler;
    private static bool _fastForward;
    private readonly Func<bool> _pauseJobExecution;
    private readonly IMaintenanceScreenJobController _maintenanceScreenJobController;
    private JobDispatcher _clientJobHandler;
    private JsonRpcTarget _target;

    ///////////////////////////////////////////////////////////////////////

    static ConnectionJobHost()
    {
        _taskScheduler = new LimitedConcurrencyLevelTaskScheduler(ResourceStringDecoder.GetString(-1797224197), Environment.ProcessorCount * 6);
        _taskScheduler.TaskCountChanged += count => _fastForward = count > 20;
    }

    public ConnectionJobHost(ILoggerFactory loggerFactory, Uri uri, bool validateServerCertificate, ICredentials credentials, IMaintenanceScreenJobController maintenanceScreenJobController, Func<bool> pauseJobExecution, ClientJobSecurityContext securityContext) : base(loggerFactory, uri, validateServerCertificate, credentials, securityContext)
    {
        Microsoft.Requires.NotNull(maintenanceScreenJobController, ResourceStringDecoder.GetString(-1797224301));
        Microsoft.Requires.NotNull(pauseJobExecution, ResourceStringDecoder.GetString(-1797224271));

        _pauseJobExecution = pauseJobExecution;
        _maintenanceScreenJobController = maintenanceScreenJobController;
    }

    ///////////////////////////////////////////////////////////////////////

    public JobDispatcher GetClientJobHandler()
    {
        return _clientJobHandler;
    }

    private void SetClientJobHandler(JobDispatcher handler)
    {
        _clientJobHandler = handler;
    }

    public JsonRpcTarget GetJsonRpcTarget()
    {
        return _target;
    }

    private void SetTarget(JsonRpcTarget target)
    {
        _target = target;
    }

    ///////////////////////////////////////////////////////////////////////

    public override k_ClientConnection GetConnection()
    {
        return base.GetConnection();
    }

    public override void SetConnection(k_ClientConnection connection)
    {
        base.SetConnection(connection);

        if (Container.IsRegistered<JobDispatcher>())
        {
            Container.Resolve<JobDispatcher>().SetConnection(connection);
        }
    }

    public override void Initialize()
    {
        base.Initialize();
        SetTarget(Container.Resolve<JsonRpcTarget>());
        SetClientJobHandler(Container.Resolve<JobDispatcher>());
        Container.Resolve<TargetDispatcher<MessageRequest, MessageResponse>>().RequestAcknowledged += OnRequestAcknowledged;
    }

    protected override IUnityContainer CreateContainer()
    {
        var container = base.CreateContainer();
        container.RegisterInstance<TaskScheduler>(ResourceStringDecoder.GetString(-1797224288), _taskScheduler);
        container.RegisterFactory<ITargetSelector>(CreateTargetSelector, new ContainerControlledLifetimeManager());
        container.RegisterFactory<TargetDispatcher<MessageRequest, MessageResponse>>(CreateTargetDispatcher, new ContainerControlledLifetimeManager());
        container.RegisterFactory<IProcessor>(ResourceStringDecoder.GetString(-1797224118), c => c.Resolve<TargetDispatcher<MessageRequest, MessageResponse>>(), null);
        container.RegisterInstance(typeof(JobSuspender), new JobSuspender());
        container.RegisterFactory<JobDispatcher>(CreateJobDispatcher, new ContainerControlledLifetimeManager());
        container.RegisterType<JsonRpcTarget>(new ContainerControlledLifetimeManager());
        container.RegisterFactory<IProcessor>(ResourceStringDecoder.GetString(-1797224093), c => c.Resolve<JobDispatcher>(), null);
        return container;
    }

    ///////////////////////////////////////////////////////////////////////

    private JobDispatcher CreateJobDispatcher(IUnityContainer container)
    {
        Microsoft.Requires.NotNull(container, ResourceStringDecoder.GetString(-1797224175));

        return new JobDispatcher(
            container.Resolve<ILoggerFactory>(),
            container.Resolve<JobSuspender>(),
            SecurityContext.GetJobManager(),
            SecurityContext.GetJobCreator(),
            _maintenanceScreenJobController,
            _pauseJobExecution,
            _taskScheduler);
    }

    private static TargetDispatcher<MessageRequest, MessageResponse> CreateTargetDispatcher(IUnityContainer container)
    {
        Microsoft.Requires.NotNull(container, ResourceStringDecoder.GetString(-1797224180));

        var jobSuspender = container.Resolve<JobSuspender>();
        return new TargetDispatcher<MessageRequest, MessageResponse>(
            container.Resolve<MessageBus>(),
            container.Resolve<ISecurityContext>(),
            container.Resolve<ITargetSelector>(),
            new MessageResponseFactory(),
            new MessageContextCreator(),
            _taskScheduler,
            () => _fastForward || jobSuspender.IsNextJobSuspended);
    }

    private ITargetSelector CreateTargetSelector(IUnityContainer container)
    {
        Microsoft.Requires.NotNull(container, ResourceStringDecoder.GetString(-1797224132));

        var target = container.Resolve<JsonRpcTarget>();
        target.Add(ResourceStringDecoder.GetString(-1797224149), (security, message) =>
        {
            var dispatcher = container.Resolve<JobDispatcher>();
            dispatcher.SetConnection(GetConnection());
            return new JobRpcProcessor(message, dispatcher);
        });
        var registry = new TargetRegistry(target.Target);
        registry.Register(target, JsonRpcTarget.CreateSerializer(container.Resolve<ITextSerializer>()), JsonRpcTarget.CreateDeserializer(container.Resolve<ITextSerializer>()), 2);
        return new TargetSelectorByName(registry);
    }

    private static dynamic GetMember(object target, string memberName)
    {
        var site = CallSite<Func<CallSite, object, object>>.Create(
            Binder.GetMember(
                CSharpBinderFlags.None,
                memberName,
                typeof(ConnectionJobHost),
                new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
        return site.Target(site, target);
    }

    private void OnRequestAcknowledged(dynamic request, dynamic state)
    {
        var itemsMemberName = ResourceStringDecoder.GetString(-1797223974);
        var resultMemberName = ResourceStringDecoder.GetString(-1797223987);

        if (request == null || GetMember(request, itemsMemberName) == null || state == null || GetMember(state, resultMemberName) == null)
        {
            return;
        }

        string jobId = (string) GetMember(GetMember(request, itemsMemberName)[0], ResourceStringDecoder.GetString(-1797223952));
        IClientJob job;
        if (jobId == null || SecurityContext.GetJobManager().TryGetJob(jobId, out job) == false)
        {
            return;
        }

        if (GetMember(GetMember(state, resultMemberName), ResourceStringDecoder.GetString(-1797223964)) == e_JobExecutionState.Completed || job.State == e_JobExecutionState.Failed)
        {
            RemoveJob(job);

            (job as IDisposable)?.Dispose();
        }
    }

    private bool RemoveJob(IClientJob job)
    {
        var result = SecurityContext.GetJobManager() != null && job.IsUserJob();
        if (result)
        {
            result = SecurityContext.GetJobManager().TryRemoveJob(job);

            Logger.Debug(ResourceStringDecoder.GetString(-1797223960), job.Name, job.JobIdx);
        }

        return result;
    }

    public override Task DisposeAsync()
    {
        if (Container.IsRegistered<TargetDispatcher<MessageRequest, MessageResponse>>())
        {
            Container.Resolve<TargetDispatcher<MessageRequest, MessageResponse>>().RequestAcknowledged -= OnRequestAcknowledged;
        }

        SetConnection(null);

        return base.DisposeAsync();
    }
}
