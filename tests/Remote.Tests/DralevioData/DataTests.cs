using System;
using System.IO;
using System.Xml.Serialization;
using Dralevio.Common.Components;
using Dralevio.Common.Tools;
using Dralevio.Data;
using DralevioCommon;
using Xunit;

namespace DralevioData
{
    [Collection("DataTools")]
    public class DataTests
    {
        [Fact] // component set up from its loader arguments and the connection strings of the configuration
        public void DataComponentRegistersProviderFromProtectedConnectionString()
        {
            var secret = ProtectedDataHelper.Protect("pw");
            var app = CommonTests.NewApplication(CommonTests.TempDir(),
                "<Configuration><ConnectionStrings><Add Name='Default' ConnectionString='Data Source=db;Password=%$" + secret + "$%' Encrypted='true'/></ConnectionStrings></Configuration>");
            new Dralevio.Common.k_ConfigurationManagerComponent().Initialize(app, null);

            var arguments = (k_DataComponent.k_Arguments)new XmlSerializer(typeof(k_DataComponent.k_Arguments)).Deserialize(new StringReader(
                "<Arguments xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'><ConnectionSettings ConfigurationName='Default' ConfigurationPath='ConnectionStrings' DefaultConnectionName='Default'/>" +
                "<CacheSettings><Cache TableName='Orders'/></CacheSettings></Arguments>"));
            var component = new k_DataComponent();
            component.Initialize(app, arguments);
            try
            {
                Assert.Same(k_DataTools.DbDataProvider, app.FindThrow<IDbDataProvider>());
                var connection = k_DataTools.CreateConnection();
                Assert.Equal("Data Source=db;Password=pw", connection.ConnectionString);
                Assert.True(k_SchemaCache.Instance.TryGetCacheSettings("Orders", out _));
            }
            finally
            {
                component.Dispose();
            }
            Assert.Null(k_DataTools.DbDataProvider);
        }

        [Fact] // the settings write themselves as XML and read back
        public void ConnectionStringSettingsRoundTripAsXml()
        {
            var settings = new k_ConnectionStringSettings { Items = new System.Collections.Generic.Dictionary<string, k_ConnectionStringSetting> { ["Default"] = new k_ConnectionStringSetting { ConnectionString = "Data Source=db" } } };
            var serializer = new XmlSerializer(typeof(k_ConnectionStringSettings));
            var text = new StringWriter();
            serializer.Serialize(text, settings);
            var back = (k_ConnectionStringSettings)serializer.Deserialize(new StringReader(text.ToString()));
            Assert.Equal("Data Source=db", back.Items["Default"].ConnectionString);
            Assert.False(back.Items["Default"].Encrypted);
        }

        [Fact] // fields are tracked as changed; writing reaches the database host through k_DataTools
        public void RecordTracksChangesAndNeedsProvider()
        {
            var schema = new k_TableSchema("Orders", new[] { new k_ColumnSchema("Id"), new k_ColumnSchema("Name") }, 0, new[] { 0, 1 });
            var record = new k_DataRecord(schema);
            record[1] = "n";
            Assert.True(record.IsChanged(1));
            Assert.False(record.IsChanged(0));
            Assert.Throws<InvalidOperationException>(() => record.Update());
        }
    }
}
