using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Dralevio.Data
{
	#region Configuration Classes
	/// <summary>
	/// Represent a connection string setting
	/// </summary>
	[Configuration.ConfigurationElement]
	public class k_ConnectionStringSetting
	{

		/// <summary>
		/// Database connection string
		/// </summary>
		[XmlIgnore]
		public string ConnectionString
		{
			get
			{
				if (string.IsNullOrEmpty(ms_ConnectionString))
				{
					InitConnectionString();
				}

				return ms_ConnectionString;
			}

			set
			{
				ms_ConnectionStringEncrypted = ms_ConnectionString = value;
				Encrypted = false;
			}
		}
		private string ms_ConnectionString;																		// Local, unencrypted version of the connection string

		/// <summary>
		/// Encrypted database connection string
		/// </summary>
		[Configuration.ConfigurationProperty("ConnectionString")]
		public string ConnectionStringEncrypted
		{
			get
			{
				return ms_ConnectionStringEncrypted;
			}
			set
			{
				ms_ConnectionStringEncrypted = value;
				ms_ConnectionString = string.Empty;
			}
		}
		private string ms_ConnectionStringEncrypted;																// Encrypted version of the connection string

		/// <summary>
		/// Name of the .NET data provider to use.
		/// Currently only "SQLServer" is supported
		/// </summary>
		[Configuration.ConfigurationProperty("ProviderName")]
		public string ProviderName { get; set; }

		/// <summary>
		/// Indicate if there is an encrypted part in the connection string
		/// </summary>
		[Configuration.ConfigurationProperty("Encrypted", DefaultValue = false)]
		public bool Encrypted { get; set; }

		/// <summary>
		/// Find the encrypted part of the connection string
		/// The encrypted pasword is bounded by '%$' and '$%'
		/// string is checked for the presence of the encrypted password in such a case the SubString including the delimiters is returned
		/// null is returned otherwise
		/// </summary>
		/// <param name="str">The connection string</param>
		/// <returns>SubString including delimeters if present otherwise null</returns>
		private static string GetPW(string str)
		{
			var begin = str.IndexOf("%$");
			var end = str.IndexOf("$%");
			if (begin >= 0 && begin < end)
			{
				return str.Substring(begin, end - begin + 2);
			}
			return null;
		}

		/// <summary>
		/// Init the ConnectionString property
		/// Decrypt the encrypted part if nessesary
		/// </summary>
		private void InitConnectionString()
		{
			string pw;
			if (Encrypted && !string.IsNullOrEmpty(pw = GetPW(ms_ConnectionStringEncrypted)))
			{
				var unprotectedString = Dralevio.Common.Tools.ProtectedDataHelper.Unprotect(pw.Substring(2, pw.Length - 4));
				ms_ConnectionString = ms_ConnectionStringEncrypted.Replace(pw, unprotectedString);
				return;
			}
			ms_ConnectionString = ms_ConnectionStringEncrypted;
		}
	}

	/// <summary>
	/// Contains a KeyValue List of connection strings
	/// </summary>
	[Configuration.ConfigurationElement()]
	[XmlRoot("ConnectionStrings")]
	public class k_ConnectionStringSettings : IXmlSerializable
	{
		/// <summary>
		/// Gets the connection settings.
		/// </summary>
		/// <param name="ak_Configuration">The configuration.</param>
		/// <returns>k_ConnectionStringSettings.</returns>
		public static k_ConnectionStringSettings GetSettings(Configuration.IConfiguration ak_Configuration)
		{
			return ak_Configuration.GetElement<k_ConnectionStringSettings>("ConnectionStrings");
		}

		/// <summary>
		/// Gets the connection.
		/// </summary>
		/// <param name="ak_Configuration">The configuration.</param>
		/// <param name="as_ConnectionName">Name of the as_ connection.</param>
		/// <returns>k_ConnectionStringSetting.</returns>
		public static k_ConnectionStringSetting GetConnection(Configuration.IConfiguration ak_Configuration,
		                                                               string as_ConnectionName)
		{
			var lk_Settings = GetSettings(ak_Configuration);
			if (lk_Settings != null && lk_Settings.Items != null && lk_Settings.Items.TryGetValue(as_ConnectionName, out var lk_ConnectionString))
			{
				return lk_ConnectionString;
			}
			return null;
		}

		/// <summary>
		/// Gets the default connection.
		/// </summary>
		/// <param name="ak_Configuration">The configuration.</param>
		/// <returns>k_ConnectionStringSetting.</returns>
		public static k_ConnectionStringSetting GetDefaultConnection(Configuration.IConfiguration ak_Configuration)
		{
			var settings = GetSettings(ak_Configuration);
			if (settings == null || settings.Items == null)
				return null;

			if (settings.Items.TryGetValue("Default", out var connection) ||
				settings.Items.TryGetValue("default", out connection) ||
				settings.Items.TryGetValue("", out connection))
				return connection;

			return null;
		}

		/// <summary>
		/// List of connection strings
		/// </summary>
		[Configuration.ConfigurationProperty("")]
		[Configuration.ConfigurationDictionary("Add", "Name")]
		public System.Collections.Generic.Dictionary<string, k_ConnectionStringSetting> Items
		{
			get { return mk_ConnectionStrings; }
			set { mk_ConnectionStrings = value; }
		}
		private System.Collections.Generic.Dictionary<string, k_ConnectionStringSetting> mk_ConnectionStrings;


		#region IXmlSerializable Members
		/// <summary>
		/// This method is reserved and should not be used.
		/// </summary>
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
			var lk_Reader = new Configuration.ReaderWriter.k_XmlElementReader(ak_Reader);
			var lk_Processor = new Configuration.k_ConfigurationElementProcessor(typeof(k_ConnectionStringSettings));

			lk_Processor.Read(this, lk_Reader);
		}

		/// <summary>
		/// Writes the settings to an XML writer.
		/// </summary>
		/// <param name="ak_Writer">The writer</param>
		public void WriteXml(System.Xml.XmlWriter ak_Writer)
		{
			var lk_Processor = new Configuration.k_ConfigurationElementProcessor(typeof(k_ConnectionStringSettings));

			var lk_XmlWriter = new Configuration.ReaderWriter.k_XmlElementWriter(ak_Writer);
			lk_Processor.Write(this, lk_XmlWriter);
		}
		#endregion
	}
	#endregion

}
