using System;
using System.IO;
using System.Reflection;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Common.User;
using GarmeVan.Tests.Service;
using JsonRPC.Windows.NetPipes;
using Microsoft.Win32;
using Xunit;

namespace GarmeVan.Tests.Automation
{
    [Collection("GarmeVan.Service pipe")]
    public class AutomationTests
    {
        // /ss <file> after the service wait (SCM, host's edge): the encrypted file is read, decrypted and handed to the
        // service's startup module, whose failure text (the Windows logon check of the autologon user, host's edge) is printed.
        [Fact]
        public void StartupSettingsFileIsAppliedThroughTheServicePipe()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon").Dispose();
            var file = Path.GetTempFileName();
            var settings = new StartupSettings { AutoLogon = true, AutoLogonCredentials = new UserCredentials("kiosk", "secret", null) };
            File.WriteAllText(file, settings.ToJson(mustEncrypt: true).ToString());
            Assert.DoesNotContain("secret", File.ReadAllText(file));

            using (var service = new ServiceFixture())
            using (var client = NetPipeClient.MessageClient(MessageServerNames.Service, "Communicator"))
            {
                Assert.True(client.Start(10000));
                var module = new GarmeVan.Automation.Module();
                Set(module, "_startup", client.GetProxy<IGarmeVanServiceStartup>());
                Set(module, "_system", client.GetProxy<IGarmeVanServiceSystem>());
                var output = new StringWriter();
                var console = Console.Out;
                Console.SetOut(output);
                try
                {
                    typeof(GarmeVan.Automation.Module).GetMethod("ApplyStartupSettings", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(module, new object[] { file });
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("Failed to verify allowed credentials for the AutoLogon user", output.ToString());
            }
        }

        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}
