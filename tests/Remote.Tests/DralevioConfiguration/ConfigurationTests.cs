using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;
using Xunit;

namespace DralevioConfiguration
{
    [Dralevio.Configuration.ConfigurationElement]
    public class Db
    {
        [Dralevio.Configuration.ConfigurationProperty("host", IsRequired = true)] public string Host { get; set; }
        [Dralevio.Configuration.ConfigurationProperty("port", DefaultValue = 1433)] [IntegerValidator(MinValue = 1, MaxValue = 65535)] public int Port { get; set; }
    }

    [Dralevio.Configuration.ConfigurationElement]
    public class App
    {
        [Dralevio.Configuration.ConfigurationProperty("name")] public string Name { get; set; }
        [Dralevio.Configuration.ConfigurationProperty("Db")] public Db Db { get; set; }
        [Dralevio.Configuration.ConfigurationProperty("Ports"), ConfigurationList("Port")] public List<int> Ports { get; set; }
        [Dralevio.Configuration.ConfigurationProperty("Vars"), ConfigurationDictionary("Add", "Key")] public Dictionary<string, string> Vars { get; set; }
    }

    public class ConfigurationTests
    {
        internal static App Read(string xml)
        {
            using var reader = XmlReader.Create(new StringReader(xml));
            reader.MoveToContent();
            var app = new App();
            new k_ConfigurationElementProcessor(typeof(App)).Read(app, new k_XmlElementReader(reader));
            return app;
        }

        [Fact]
        public void ElementMapsOntoObjectAndBack()
        {
            var app = Read("<App name='x'><Db host='h'/><Ports><Port>1</Port><Port>2</Port></Ports><Vars><Add Key='a'>v</Add></Vars></App>");
            Assert.Equal(("x", "h", 1433), (app.Name, app.Db.Host, app.Db.Port));
            Assert.Equal(new[] { 1, 2 }, app.Ports);
            Assert.Equal("v", app.Vars["a"]);

            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("App");
                new k_ConfigurationElementProcessor(typeof(App)).Write(app, new k_XmlElementWriter(writer));
                writer.WriteEndElement();
            }
            var back = Read(text.ToString());
            Assert.Equal((app.Name, app.Db.Host, app.Db.Port, "v"), (back.Name, back.Db.Host, back.Db.Port, back.Vars["a"]));
            Assert.Equal(app.Ports, back.Ports);
        }

        [Theory] // required value missing, validator failing
        [InlineData("<App><Db/></App>")]
        [InlineData("<App><Db host='h' port='99999'/></App>")]
        public void InvalidElementIsRejected(string xml)
        {
            Assert.Throws<k_ConfigurationErrorsException>(() => Read(xml));
        }

        private static string TempFile(string content)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void ConfigurationReadsFromSourceAndWrites()
        {
            var source = new k_ConfigurationSource();
            source.AddReader(new k_XmlUriConfigurationReader(TempFile("<Configuration><App name='x'><Db host='h' port='2'/></App></Configuration>")), true, 0);
            var config = new k_Configuration { Source = source };
            config.AddElementDeclaration("App", typeof(App));
            config.Read();
            Assert.Equal("x", config.GetElement<App>("App").Name);
            Assert.Equal(2, config.GetElement<Db>("App/Db").Port);

            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            source.SetWriter(new k_XmlFileConfigurationWriter(output));
            config.SetElement("App", new App { Name = "y", Db = new Db { Host = "k", Port = 3 } });
            config.Write();
            var written = new k_ConfigurationSource();
            written.AddReader(new k_XmlUriConfigurationReader(output), true, 0);
            var reread = new k_Configuration { Source = written };
            Assert.Equal(("y", 3), (reread.GetElement<App>("App").Name, reread.GetElement<Db>("App/Db").Port));
        }

        [Fact] // a required reader that cannot open fails the read; an optional one is skipped
        public void MissingReaderFailsOnlyWhenRequired()
        {
            var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            var optional = new k_ConfigurationSource();
            optional.AddReader(new k_XmlUriConfigurationReader(missing), false, 0);
            new k_Configuration { Source = optional }.Read();

            var required = new k_ConfigurationSource();
            required.AddReader(new k_XmlUriConfigurationReader(missing), true, 0);
            Assert.ThrowsAny<IOException>(() => new k_Configuration { Source = required }.Read());
        }

        [Fact]
        public void ManagerFindsElementsOfNamedConfigurations()
        {
            var source = new k_ConfigurationSource();
            source.AddReader(new k_XmlUriConfigurationReader(TempFile("<Configuration><App name='m'/></Configuration>")), true, 0);
            var manager = new k_ConfigurationManager();
            manager.AddConfiguration(manager.DefaultConfigurationName, new k_Configuration { Source = source });

            Assert.Equal("m", manager.GetElement<App>("Default", "App").Name);
            Assert.Null(manager.TryGetElement<App>("Other", "App"));
            Assert.Null(manager.GetConfiguration("Other"));
            Assert.Throws<k_ConfigurationNotFoundException>(() => manager.GetElement<App>("Other", "App"));
        }
    }
}
