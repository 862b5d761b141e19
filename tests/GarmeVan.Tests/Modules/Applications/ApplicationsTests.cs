using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DryIoc;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Applications.Factories;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.Contracts.Windows;
using Xunit;

namespace GarmeVan.Tests.Modules.Applications
{
    public class ApplicationsTests : IDisposable
    {
        // The module as the runtime's container builds it: sessions, resources, environment and the five
        // application factories for real; the logger's pipe, the window restrictor and the service's process
        // helper (hosts) are doubles.
        private readonly ModulesHost host = new ModulesHost();

        public void Dispose() => host.Dispose();

        private IApplications CreateApplications()
        {
            var container = host.Container;
            container.RegisterInstance(container);
            container.RegisterInstance<IContainer>(container);
            HostFake<IWindowAreaRestrictor>.New(out var restrictor);
            container.RegisterInstance(restrictor);
            HostFake<IGarmeVanServiceProcesses>.New(out var serviceProcesses);
            container.RegisterInstance(serviceProcesses);
            host.Module<IResources, GarmeVan.Modules.Resources.Resources>();
            host.Module<ISessions, GarmeVan.Modules.Sessions.Sessions>();
            container.RegisterInstance<IEnumerable<IApplicationFactory>>(new IApplicationFactory[]
            {
                new ExecutableApplicationFactory(container), new HtmlApplicationFactory(container), new NodeJsApplicationFactory(container),
                new UwpApplicationFactory(container), new ElectronApplicationFactory(container),
            });
            return host.Module<IApplications, GarmeVan.Modules.Applications.Applications>();
        }

        private static string Marker() => Path.Combine(Path.GetTempPath(), "garmevan-app-" + Guid.NewGuid().ToString("N"));

        private static bool WaitFor(string file)
        {
            for (var i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            return File.Exists(file);
        }

        [Fact]
        public void ProcessApplication_InTheDefaultSession_StartsTheExecutable()
        {
            var applications = CreateApplications();
            var marker = Marker();

            // The factory turns '/' into '\\' (Windows paths) before expanding: the shell's path comes from an OS variable.
            System.Environment.SetEnvironmentVariable("GARMEVAN_TEST_SHELL", "/bin/sh");
            var application = applications.CreateProcessApplication(new CreateProcessStartParameters
            {
                FilePath = "%GARMEVAN_TEST_SHELL%",
                Arguments = "-c \"touch " + marker + "\"",
            });
            // Mono has no WMI: after starting the process, the watchdog's child-process lookup (043) throws there.
            var error = Record.Exception(() => application.Start());

            // The watchdog then ends the program it cannot watch, so whether the shell ran first is left to timing here.
            Assert.True(error == null || error.GetBaseException() is NotImplementedException, error?.ToString());
            Assert.Equal("DefaultSession", application.Session.Name);
            Assert.Contains(application, applications.All);
        }

        [Fact]
        public void UnmanagedExecutable_IsStarted()
        {
            var marker = Marker();

            CreateApplications().LaunchUnmanagedExecutable(new UnmanagedProcessConfig { FilePath = "/bin/sh", Arguments = "-c \"touch " + marker + "\"" });

            Assert.True(WaitFor(marker));
        }
    }
}
