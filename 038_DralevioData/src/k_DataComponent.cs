using System;

using Dralevio.Common.Components;
using Dralevio.Configuration;

using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace Dralevio.Data
{
	/// <summary>
	/// Component that sets the global static database data provider.
	/// </summary>
	[ComponentConfigurationType(typeof(k_DataComponent.k_Arguments))]
	public class k_DataComponent : k_Component<k_DataComponent.k_Arguments>
	{
		#region Static
		static bool mb_IsLoaded = false;
		#endregion

		/// <summary>
		/// Initializes this component.
		/// This component sets the global string connection for SQL
		/// </summary>
		/// <param name="ak_SvLocator">The services locator</param>
		/// <param name="ak_Arguments">Initialization parameters</param>
		public override void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments)
		{
			if (mb_IsLoaded) System.Diagnostics.Trace.TraceWarning("DataComponent loaded more than once. This component sets the global static SQL connection string!!!");

			#region Check Arguments
			if (ak_Arguments == null)
				throw new ArgumentNullException("ak_Arguments");
			#endregion

			base.Initialize(ak_SvLocator, ak_Arguments);

			var lk_Settings = mk_Settings.ConnectionSettings;
			var lk_ConnectionStrings = ak_SvLocator.GetConfigurationElement<k_ConnectionStringSettings>(lk_Settings.ConfigurationName, lk_Settings.ConfigurationPath);
			var db = new k_DbDataProvider(lk_ConnectionStrings.Items, lk_Settings.DefaultConnectionName);

			TryRegister<IDbDataProvider>(db);
			k_DataTools.DbDataProvider = db;
			mb_IsLoaded = true;

			// init table cache settings
			foreach (var settings in mk_Settings.CacheSettings)
			{
				k_SchemaCache.Instance.AddCacheSettings(settings.TableName, settings);
			}
		}
		/// <summary>
		/// Dispose of this object and all resources it defines
		/// </summary>
		public override void Dispose()
		{
			// unload services
			UnregisterServices(false);

			k_DataTools.DbDataProvider = null;
			mb_IsLoaded = false;
			mk_Settings = null;
			mk_SvLocator = null;
		}

		/// <summary>
		/// Contains the component initialization parameters.
		/// </summary>
		[Configuration.ConfigurationElement()]
		[XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
		public class k_Arguments : IXmlSerializable	// Make it XmlSerializable to be consistent with the base class, protect it from being serialized
		{
			#region Properties
			/// <summary>
			/// Gets/sets the configuration settings.
			/// </summary>
			[Configuration.ConfigurationProperty()]
			public k_ConnectionSettings ConnectionSettings
			{
				get { return mr_ConnectionSettings; }
				set { mr_ConnectionSettings = value; }
			}
			k_ConnectionSettings mr_ConnectionSettings;


			/// <summary>
			/// Gets/sets the cache settings.
			/// </summary>
			[Configuration.ConfigurationProperty()]
			[Configuration.ConfigurationList("Cache")]
			public k_CacheSettings[] CacheSettings
			{
				get { return mk_CacheSettings; }
				set { mk_CacheSettings = value; }
			}
			k_CacheSettings[] mk_CacheSettings;

			#endregion

			#region IXmlSerializable Members
			/// <summary>
			/// This method is reserved and should not be used.
			/// </summary>
			/// <returns></returns>
			public XmlSchema GetSchema()
			{
				return (null);
			}

			/// <summary>
			/// Reads the settings from an XML reader
			/// </summary>
			/// <param name="ak_Reader">The reader</param>
			public void ReadXml(System.Xml.XmlReader ak_Reader)
			{
				var lk_Processor = new Configuration.k_ConfigurationElementProcessor(this.GetType());
				var lk_Reader = new Configuration.ReaderWriter.k_XmlElementReader(ak_Reader);

				lk_Processor.Read(this, lk_Reader);
			}

			/// <summary>
			/// Writes the settings to an XML writer.
			/// </summary>
			/// <param name="ak_Writer">The writer</param>
			public void WriteXml(System.Xml.XmlWriter ak_Writer)
			{
				var lk_Processor = new Configuration.k_ConfigurationElementProcessor(this.GetType());
				var lk_XmlWriter = new Configuration.ReaderWriter.k_XmlElementWriter(ak_Writer);

				lk_Processor.Write(this, lk_XmlWriter);
			}
			#endregion
		}

		/// <summary>
		/// Defines which connection string is needed from k_ConnectionStringSettings
		/// </summary>
		[Configuration.ConfigurationElement()]
		public class k_ConnectionSettings
		{
			/// <summary>
			/// Name of the linked configuration file
			/// </summary>
			[Configuration.ConfigurationProperty()]
			public string ConfigurationName { get; set; }

			/// <summary>
			/// Path to the values in the linked configuration file that should be used
			/// </summary>
			[Configuration.ConfigurationProperty()]
			public string ConfigurationPath { get; set; }

			/// <summary>
			/// Name of the connection to use as the default
			/// </summary>
			[Configuration.ConfigurationProperty()]
			public string DefaultConnectionName { get; set; }
		}
	}
}
