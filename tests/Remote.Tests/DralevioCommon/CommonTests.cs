using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.FileSystem;
using Dralevio.Common.LogMessages;
using Dralevio.Common.Serialization;
using Dralevio.Common.Text;
using Dralevio.Common.Tools;
using Dralevio.Configuration;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.Manager;
using DralevioConfiguration;
using Xunit;

namespace DralevioCommon
{
    public class SettingsComponent : k_Component<App>
    {
        public App Settings => mk_Settings;
    }

    public class LoaderApplication : k_Application
    {
        public LoaderApplication(IEnvironmentDescription env) : base(env) { }
        public IComponentLoader Loader => mk_ComponentLoader;
    }

    public class CommonTests
    {
        internal static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        internal static k_Application NewApplication(string dir, string configXml)
        {
            var config = Path.Combine(dir, "app.config");
            File.WriteAllText(config, configXml);
            var os = new k_OperatingSystem(Environment.OSVersion, e_ProcessorArchitecture.X64);
            var env = new k_EnvironmentDescription(os, "Company", "Product", new Version(1, 2), dir) { AppConfigurationFilePath = config };
            return new k_Application(env);
        }

        [Fact] // service table, locator and a component reading its settings through a configuration link
        public void ComponentTakesLinkedSettingsFromConfigurationManager()
        {
            var app = NewApplication(TempDir(), "<Configuration><App name='linked'/></Configuration>");
            Assert.Throws<k_ServiceMissingException>(() => app.FindThrow<IConfigurationManager>());
            var manager = new k_ConfigurationManager();
            app.Register(manager, typeof(IConfigurationManager));
            var source = new k_ConfigurationSource();
            source.AddReader(new Dralevio.Configuration.ReaderWriter.k_XmlUriConfigurationReader(Path.Combine(Path.GetDirectoryName(app.Find<IEnvironmentDescription>().AppConfigurationFilePath), "app.config")), true, 0);
            manager.AddConfiguration("Default", new k_Configuration { Source = source });

            var component = new SettingsComponent();
            component.Initialize(app, new k_ConfigurationLinkArguments { Name = "Default", Path = "App" });
            Assert.Equal("linked", component.Settings.Name);
            Assert.Throws<k_ConfigurationNotFoundException>(() => app.GetConfiguration("Missing"));
        }

        [Fact]
        public void BrokerCallsHandlersByPriority()
        {
            var broker = new k_EventBroker();
            var calls = new List<string>();
            broker.AddHandlerT<int>("E", v => calls.Add("low" + v), e_EventHandlerPriority.Low, false);
            broker.AddHandlerT<int>("E", v => calls.Add("high" + v), e_EventHandlerPriority.Highest, false);
            broker.AddHandlerT<int>("Other", v => calls.Add("other"), e_EventHandlerPriority.Highest, false);
            broker.FireEventT("E", 1);
            Assert.Equal(new[] { "high1", "low1" }, calls);
        }

        [Fact] // a handler that removes itself while its event fires; the later handlers still run
        public void BrokerFiresRemainingHandlersWhenAHandlerRemovesItself()
        {
            var broker = new k_EventBroker();
            var calls = new List<string>();
            Action<int> once = null;
            once = v => { calls.Add("once" + v); broker.RemoveHandlerT("E", once); };
            broker.AddHandlerT<int>("E", once, e_EventHandlerPriority.Highest, false);
            broker.AddHandlerT<int>("E", v => calls.Add("low" + v), e_EventHandlerPriority.Low, false);
            broker.FireEventT("E", 1);
            broker.FireEventT("E", 2);
            Assert.Equal(new[] { "once1", "low1", "low2" }, calls);
        }

        [Fact] // handlers added and removed from several threads while events fire; the broker changed its lists unguarded
        public void BrokerKeepsHandlersChangedFromSeveralThreads()
        {
            var broker = new k_EventBroker();
            var calls = 0;
            Action<int> count = v => Interlocked.Add(ref calls, v);
            System.Threading.Tasks.Parallel.For(0, 8, t =>
            {
                for (int i = 0; i < 4000; i++)
                {
                    broker.AddHandlerT("E" + i % 16, count);
                    broker.FireEventT("E" + (i + 1) % 16, 0);
                }
                for (int i = 0; i < 4000; i += 2)
                    broker.RemoveHandlerT("E" + i % 16, count);
            });
            for (int i = 0; i < 16; i++)
                broker.FireEventT("E" + i, 1);
            Assert.Equal(8 * 2000, calls);
        }

        [Fact] // events run at their time; a callback fault is reported through EventException
        public void SchedulerRunsEventsAndReportsFaults()
        {
            var scheduler = new k_Scheduler(new DateTimeProvider());
            var ran = new ManualResetEventSlim();
            var fault = new ManualResetEventSlim();
            scheduler.EventException += (s, e, ex) => fault.Set();
            scheduler.AddEvent(scheduler.CreateOneTimeEvent(_ => ran.Set(), null, DateTime.UtcNow.AddMilliseconds(50)));
            scheduler.AddEvent(scheduler.CreatePeriodicEvent(_ => throw new InvalidOperationException(), null, DateTime.UtcNow.AddMilliseconds(50), TimeSpan.FromSeconds(1)));
            scheduler.Start();
            try
            {
                Assert.True(ran.Wait(5000));
                Assert.True(fault.Wait(5000));
            }
            finally
            {
                scheduler.Stop();
            }
        }

        [Fact]
        public void EnvironmentExpandsApplicationMacros()
        {
            var dir = TempDir();
            var env = (IEnvironmentDescription)NewApplication(dir, "<Configuration/>").FindService(typeof(IEnvironmentDescription));
            Assert.Equal(Path.Combine(dir, "x"), env.ExpandPath("$(AppDir)/x"));
            Assert.Equal("Product 1.2", env.ExpandUserVariables("$(ProductName) $(ProductVersion)"));
        }

        [Fact] // default configuration from the application's file; its raw file replaced with a backup
        public void ConfigurationManagerComponentReadsAppConfigAndReplacesFile()
        {
            var dir = TempDir();
            var app = NewApplication(dir, "<Configuration><App name='a'/></Configuration>");
            new k_ConfigurationManagerComponent().Initialize(app, null);
            Assert.Equal("a", app.GetConfigurationElement<App>("Default", "App").Name);

            var file = app.FindThrow<IConfigFileManager>().GetConfigFile("Default");
            var original = file.ReadFile();
            file.WriteNewFile(new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(dir, "app.config")));
            Assert.Contains(Directory.GetFiles(dir, "app.config.backup.*"), f => File.ReadAllBytes(f).SequenceEqual(original));
            Assert.Throws<k_ConfigurationNotFoundException>(() => app.FindThrow<IConfigFileManager>().GetConfigFile("Other"));
        }

        [Fact] // components loaded from loader XML and activated by set; their services found through the application
        public void LoaderActivatesComponentSets()
        {
            var dir = TempDir();
            var env = (IEnvironmentDescription)NewApplication(dir, "<Configuration><App name='l'/></Configuration>").FindService(typeof(IEnvironmentDescription));
            var app = new LoaderApplication(env);
            app.Loader.LoadConfiguration(new StringReader(
                "<Loader xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'>" +
                "<Component Id='config' Type='Dralevio.Common.k_ConfigurationManagerComponent, Dralevio.Common'><Arguments/></Component>" +
                "<Set Id='main'><Component Id='config'/></Set><Activate Set='main'/></Loader>"));
            Assert.Equal("main", app.Loader.ActiveSetId);
            Assert.Equal("l", app.GetConfigurationElement<App>("Default", "App").Name);
            app.Loader.DeactivateComponent("config");
            Assert.Empty(app.Loader.ActiveComponents);
        }

        [Fact] // WriteNew(Stream) used to leave the current file empty
        public void ConfigFileSourceWritesStreamContent()
        {
            var path = Path.Combine(TempDir(), "c.xml");
            File.WriteAllText(path, "old");
            new k_ConfigFileSource(path, 5).WriteNew(new MemoryStream(new byte[] { 7 }));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(path));
        }

        [Fact] // after RenameFile the reader and writer used to keep the old path, so reading and writing failed
        public void ConfigFileSourceReadsAndWritesRenamedFile()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "c.xml"), "<Configuration><App name='a'/></Configuration>");
            var source = new k_ConfigFileSource(Path.Combine(dir, "c.xml"), 5);
            source.RenameFile(Path.Combine(dir, "d.xml"));
            var config = new k_Configuration { Source = source };
            Assert.Equal("a", config.GetElement<App>("App").Name);
            config.Write();
            Assert.Contains("name=\"a\"", File.ReadAllText(Path.Combine(dir, "d.xml")));
        }

        [Fact] // Restore of the oldest backup used to delete it before copying it back
        public void FileBackupRestoresItsOldestBackup()
        {
            var path = Path.Combine(TempDir(), "c.xml");
            File.WriteAllText(path, "1");
            var backup = new k_FileBackup(path, 2);
            backup.Write(new byte[] { (byte)'2' });
            backup.Write(new byte[] { (byte)'3' });
            backup.Restore(2);
            Assert.Equal("1", File.ReadAllText(path));
        }

        [Fact] // a new file size used to empty the file first
        public void SetFileSizeKeepsTheFileContent()
        {
            var path = Path.Combine(TempDir(), "a.txt");
            File.WriteAllText(path, "abcdef");
            Dralevio.Common.IO.k_File.SetFileSize(path, 3);
            Assert.Equal("abc", File.ReadAllText(path));
        }

        [Fact]
        public void StringTableLoadsTextsAndMarksMissingOnes()
        {
            var path = Path.Combine(TempDir(), "s.stringtable");
            File.WriteAllText(path, "<Strings Version='1.0' DefaultLcid='1033'><Locale Lcid='1033'/><String Id='1'>Hello</String></Strings>");
            var table = new k_StringTable();
            table.AddLoader(new k_XmlStringLoader(path));
            Assert.Equal("Hello", table.Load(1, 1033));
            Assert.Equal("Missing String [ID: 99]", table.Load(99, 1033));
        }

        [Fact]
        public void MessageLogKeepsLastMessages()
        {
            var log = new k_MessageLog("app", 2);
            var written = new ManualResetEventSlim();
            log.MessageWritten += m => written.Set();
            log.Notification("one");
            log.Warning("two");
            log.Error("three");
            Assert.Equal(new[] { "three", "two" }, log.LastMessages.Select(m => m.Text).OrderByDescending(t => t.Length));
            Assert.True(written.Wait(5000));
        }

        [Fact]
        public void LocalFileSystemGetsAndSearchesFiles()
        {
            var dir = TempDir();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "b.log"), "x");
            var fs = new k_LocalFileSystem(new k_LocalFilePropertyProvider(new FileOpener()));
            var info = fs.Get(Path.Combine(dir, "a.txt"));
            Assert.Equal(("a.txt", 3L, true), (info.Name, info.Length, info.IsFile));
            var found = fs.SearchChildren(dir, new r_FileProperties(e_FilePropertyMask.Name), false, "*.txt", fs.FilesOnlyFilter, null);
            Assert.Equal(new[] { "a.txt" }, found.Select(f => f.Name));
            Assert.False(fs.TryGet(Path.Combine(dir, "none"), out _));
        }

        [Fact] // a file's checksum, asked alone or with its file-system properties (the provider kept only its size)
        public void LocalFileSystemGetsChecksumAloneOrWithFileSystemProperties()
        {
            var path = Path.Combine(TempDir(), "a.txt");
            File.WriteAllText(path, "abc");
            var fs = new k_LocalFileSystem(new k_LocalFilePropertyProvider(new FileOpener()));
            Assert.Equal(0x024D0127u, fs.Get(path, new[] { e_FileProperty.Checksum }).Checksum);
            var info = fs.Get(path, new r_FileProperties(e_FilePropertyMask.BasicProperties | e_FilePropertyMask.Checksum));
            Assert.Equal((0x024D0127u, 3L), (info.Checksum, info.Length));
        }

        [Fact] // the Standard properties of a text file shorter than a DOS header: no architecture (PEImageHelper read past its end)
        public void LocalFileSystemGetsStandardPropertiesOfShortTextFile()
        {
            var path = Path.Combine(TempDir(), "short.txt");
            File.WriteAllText(path, "abc");
            var info = new k_LocalFileSystem(new k_LocalFilePropertyProvider(new FileOpener())).Get(path, new r_FileProperties(e_FilePropertyMask.Standard));
            Assert.Equal((3L, false), (info.Length, info.HasArchitecture));
        }

        [Fact]
        public void ProtectedDataRoundTrips()
        {
            var protectedText = ProtectedDataHelper.Protect("secret");
            Assert.NotEqual("secret", protectedText);
            Assert.Equal("secret", ProtectedDataHelper.Unprotect(protectedText));
        }

        [Fact] // type-table values round trip
        public void SerializerRoundTripsTypedValues()
        {
            IBinarySerializer serializer = k_SerializerFactory<k_FormatterBinarySerializer>.Instance.Create();
            var bits = new[] { true, false, true };
            Assert.Equal(bits, serializer.Deserialize(typeof(bool[]), serializer.Serialize(typeof(bool[]), bits)));
            var id = Guid.NewGuid();
            Assert.Equal(id, serializer.Deserialize(typeof(Guid), serializer.Serialize(typeof(Guid), id)));
        }

        [Fact]
        public void CommonSectionReadsMacroMapSettings()
        {
            var path = Path.Combine(TempDir(), "app.config");
            File.WriteAllText(path, "<configuration><configSections><section name='dralevio.common' type='Dralevio.Common.Configuration.k_DralevioCommonSection, Dralevio.Common'/></configSections>" +
                "<dralevio.common><macroMapSettings expandEnvironmentVars='false'><substitutions><add name='Product' value='GV'/></substitutions></macroMapSettings></dralevio.common></configuration>");
            var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new System.Configuration.ExeConfigurationFileMap { ExeConfigFilename = path }, System.Configuration.ConfigurationUserLevel.None);
            var section = Dralevio.Common.Configuration.k_DralevioCommonSection.GetByConfig(config);
            Assert.False(section.MacroMapSettings.ExpandEnvironmentVars);
            Assert.Equal("GV", section.MacroMapSettings.Substitutions.Cast<Dralevio.Common.Configuration.k_NameValueConfigurationElement>().Single(e => e.Name == "Product").Value);
        }

        [Fact]
        public void Base32AndLoadLimiter()
        {
            Assert.Equal("N2", k_Convert.ToBase32String(new byte[] { 0x66 }));
            var data = new byte[] { 0, 255, 17, 42, 99, 128, 7 };
            var back = new byte[data.Length];
            Assert.Equal(data.Length, k_Convert.FromBase32String(k_Convert.ToBase32String(data), back));
            Assert.Equal(data, back);

            var limiter = new Dralevio.Common.Diagnostics.k_LinearIntLoadLimiter(10, TimeSpan.FromMinutes(1));
            var start = DateTime.UtcNow;
            Assert.True(limiter.TryLoad(0, start));
            Assert.True(limiter.TryLoad(4, start.AddSeconds(30)));
            Assert.False(limiter.TryLoad(2, start.AddSeconds(30)));
        }
    }
}
