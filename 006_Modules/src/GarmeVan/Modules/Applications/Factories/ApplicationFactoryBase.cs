/*
 * Shared base for the per-kind application factories. Create copies the incoming configuration,
 * lets the subclass rewrite the original through InitializeConfig, then builds an Application from
 * the DryIoc container with both versions and the session injected. The copy is taken before
 * InitializeConfig runs, so the Application receives the configuration as the caller passed it
 * alongside the one the subclass has filled in. GetFullPath is the helper the subclasses use to
 * turn configured paths into absolute ones through the environment's expansion.
 */
using DryIoc;
using Newtonsoft.Json.Linq;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Sessions;
using System.IO;
using System.Reflection;

namespace GarmeVan.Modules.Applications.Factories
{
    public abstract class ApplicationFactoryBase : IApplicationFactory
    {
        private readonly Container containerValue;
        protected readonly IEnvironment environment;
        private readonly ApplicationKind kind;

        public ApplicationKind Kind => this.kind;

        protected ApplicationFactoryBase(ApplicationKind kind, Container container)
        {
            this.containerValue = container;
            this.environment = container.Resolve<IEnvironment>();
            this.kind = kind;
        }

        public IApplication Create(ApplicationConfig applicationConfig, ISession session)
        {
            // Round-tripping through JSON with the shared serializer yields a separate object, so
            // the edits InitializeConfig makes next do not reach it.
            var unmodifiedConfiguration = JObject.FromObject(applicationConfig, JsonSerializerHelper.DefaultSerializer).ToObject<ApplicationConfig>();
            this.InitializeConfig(applicationConfig);
            // Constructor parameter 0 gets the modified config, parameter 1 the unmodified copy,
            // and any ISession parameter the given session; these rules apply only to this call
            // and resolve against a cloned registry that keeps the container's cache.
            return this.containerValue.New<Application>(
                Made.Of(parameters: Parameters.Of
                                        .Position(0, getApplicationConfig)
                                        .Position(1, getUnmodifiedConfiguration)
                                        .Type<ISession>(getSession)),
                RegistrySharing.CloneButKeepCache);

            object getApplicationConfig(Request r) => applicationConfig;
            object getUnmodifiedConfiguration(Request r) => unmodifiedConfiguration;
            ISession getSession(Request r) => session;
        }

        protected abstract void InitializeConfig(ApplicationConfig applicationConfig);

        /// <summary>
        /// Returns null or empty input unchanged; otherwise turns forward slashes into backslashes,
        /// expands it through the environment, and anchors a relative result at the entry
        /// assembly's folder, e.g. "apps/run.exe" becomes that folder combined with "apps\run.exe".
        /// </summary>
        protected string GetFullPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            filePath = filePath.Replace('/', '\\');
            filePath = environment.Expand(filePath);

            if (!Path.IsPathRooted(filePath))
            {
                var currentModulePath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                filePath = Path.Combine(currentModulePath, filePath);
            }

            return filePath;
        }
    }
}
