/*
 * Wires configuration loading into the component system. Initialize first makes sure an
 * IConfigurationManager and an IConfigFileManager exist in the service locator, creating and
 * registering new ones when missing. If no settings were supplied, it builds a default of one
 * configuration that reads and writes the application's config file. It then builds one
 * configuration per setting: declare element types, attach readers created by reflection, read,
 * attach the writer, and register it with the manager under its name. The nested argument types
 * are the XML-serialisable settings, with getters that supply defaults for omitted attributes.
 */
using Dralevio.Common.Components;
using Dralevio.Configuration;
using Dralevio.Configuration.ConfigFile;
using Dralevio.Configuration.Manager;
using Dralevio.Configuration.ReaderWriter;
using System;
using System.Xml.Serialization;

namespace Dralevio.Common
{
	//----------------------------------------------------------------------

	[ComponentConfigurationType(typeof(k_ConfigurationManagerComponent.k_Arguments))]
	public class k_ConfigurationManagerComponent : k_Component<k_ConfigurationManagerComponent.k_Arguments>
	{
		/// <summary>
		/// Initializes an instance of <see cref="k_ConfigurationManagerComponent"/> by
		/// registering a configuration manager and creating the configurations described by the settings.
		/// </summary>
		public override void Initialize( IServiceLocator ak_SvLocator, Object ak_Arguments )
		{
			// First we call the base class
			base.Initialize( ak_SvLocator, ak_Arguments );

			//-------------------------

			// We register IConfigurationManager if it does not exist
			if( !ak_SvLocator.TryFind( out IConfigurationManager lk_ConfigMgr ) )
			{
				// The locally created manager is used for the rest of the method whether or not
				// TryRegister succeeds.
				lk_ConfigMgr = new k_ConfigurationManager();
				TryRegister(lk_ConfigMgr);
			}

			// The raw files of the configurations are handed on through IConfigFileManager
			if( !ak_SvLocator.TryFind( out IConfigFileManager lk_ConfigFileMgr ) )
			{
				lk_ConfigFileMgr = new k_ConfigFileManager();
				TryRegister(lk_ConfigFileMgr);
			}

			// An environment description is required here. It supplies the default config file
			// path and expands reader and writer parameters.
			var lk_Env = mk_SvLocator.FindThrow<IEnvironmentDescription>();

			// If config is empty we create one pointing to the application's config file
			if( mk_Settings == null || mk_Settings.mk_Configurations == null )
			{
				// Settings are replaced only when absent or when they have no configuration list.
				// An empty but non-null list is kept, so no configuration is created.
				mk_Settings = k_Arguments.CreateDefault( lk_Env, lk_ConfigMgr.DefaultConfigurationName );
			}

			// Now that the Configuration manager and settings exist we get all configurations and begin thier creation
			foreach(var configurationSetting in mk_Settings.mk_Configurations)
			{
				// Create an instance of a default IConfiguration
				var lk_Config = new k_Configuration();

				// Create an instance of a default IConfigurationSource
				var lk_ConfigurationSource = new k_ConfigurationSource();

				// Set lk_Config's Source to lk_ConfigurationSource
				lk_Config.Source = lk_ConfigurationSource;

				// create all config element's declarations
				if ( configurationSetting.mk_Elements != null )
				{
					// Element declarations are optional. A null list skips this step, while
					// Type.GetType with throwOnError true makes an unresolvable type name throw
					// TypeLoadException.
					foreach ( var lk_ElementDeclaration in configurationSetting.mk_Elements )
					{
						lk_Config.AddElementDeclaration( lk_ElementDeclaration.ms_Path, Type.GetType( lk_ElementDeclaration.ms_TypeName, true ) );
					}
				}

				// Readers never returns null: an omitted Readers list yields one default reader, a
				// k_XmlUriConfigurationReader pointed at $(ConfigFilePath).
				foreach( var lk_Reader in configurationSetting.Readers )
				{
					var lk_Type = lk_Reader.Type;
					// With the default ExpandParameters of true, "$(ConfigFilePath)" becomes the
					// application's config file path through ExpandPath before the reader is
					// built.
					var ls_Parameters = lk_Reader.ExpandParameters ? lk_Env.ExpandPath( lk_Reader.Parameters ) : lk_Reader.Parameters;

					var ao_Args = new Object[]{ ls_Parameters };
					// The reader type is constructed with exactly one argument, the parameter
					// string, so it needs a public constructor accepting a single string.
					var lk_Inst = Activator.CreateInstance( lk_Type, ao_Args );

					// The cast throws InvalidCastException if the configured type does not
					// implement IConfigurationElementReader.
					lk_ConfigurationSource.AddReader( (IConfigurationElementReader)lk_Inst, lk_Reader.mb_Required, lk_Reader.mi_Priority );
				}

				// Read all configuraiton items from its IConfigurationSource
				lk_Config.Read();

				// Set a source writer
				if(configurationSetting.mk_Writer != null)
				{
					// The writer is attached only after Read, so reading always goes through the
					// readers alone. A configuration without a Writer element gets neither a
					// writer nor a file registration.
					var lk_Type = configurationSetting.mk_Writer.Type;
					var ls_Parameters = configurationSetting.mk_Writer.ExpandParameters
						? lk_Env.ExpandPath( configurationSetting.mk_Writer.Parameters )
						: configurationSetting.mk_Writer.Parameters;

					var ao_Args = new Object[]{ ls_Parameters };
					var lk_Inst = Activator.CreateInstance( lk_Type, ao_Args );

					// The next line registers a file source only when the file manager is the
					// concrete k_ConfigFileManager. Otherwise it is skipped silently. The writer's
					// (possibly expanded) parameter string is used as the file path, with the
					// default backup capacity.
					lk_ConfigurationSource.SetWriter( (IConfigurationElementWriter)lk_Inst );
					( lk_ConfigFileMgr as k_ConfigFileManager )?.AddConfigFile( configurationSetting.Name, new k_ConfigFileSource( ls_Parameters, FileSystem.k_FileBackup.DefaultCapacity ) );
				}

				// Add the configuration to the manager
				lk_ConfigMgr.AddConfiguration( configurationSetting.Name, lk_Config );
			}
		}

		//--------------------------------------------------------------------------------

		public override void Dispose()
		{
			// Services are unregistered before the references are cleared, so the component no
			// longer holds settings or a locator afterwards.
			UnregisterServices( false );

			//-------
			// Clean

			mk_Settings	= null;
			mk_SvLocator	= null;
		}

		//--------------------------------------------------------------------------------

		public class k_ReaderArguments
		{
			/// <summary>
			/// Parameter expansion is on unless the XML sets ExpandParameters to false.
			/// </summary>
			private const bool DefaultExpandParameters = true;

			[XmlAttribute("Parameters")]
			public string		ms_Parameters = null;

			[XmlAttribute("Required")]
			public bool			mb_Required = true;

			[XmlAttribute("Priority")]
			public int			mi_Priority = 0;

			[XmlAttribute("Type")]
			public string		ms_TypeName = null;
			public bool			mb_ExpandParameters = DefaultExpandParameters;

			[XmlIgnore]
			internal Type		Type
			{
				// A missing Type attribute selects k_XmlUriConfigurationReader. A named type must
				// resolve or Type.GetType throws.
				get { return ms_TypeName == null ? typeof( k_XmlUriConfigurationReader ) : Type.GetType( ms_TypeName, true ); }
			}

			[XmlAttribute("ExpandParameters")]
			public bool			ExpandParameters
			{
				get { return mb_ExpandParameters; }
				set { mb_ExpandParameters = value; }
			}

			internal string	Parameters
			{
				get
				{
					if( ms_Parameters == null )
					{
						// Only the default reader type gets the "$(ConfigFilePath)" fallback. A
						// custom type with no Parameters attribute receives null.
						return ms_TypeName == null ? "$(ConfigFilePath)" : null;
					}
					return ms_Parameters;
				}
			}
		}	//-----------------------------------------------------------------------------

		public class k_WriterArguments
		{
			private const bool DefaultExpandParameters = true;

			[XmlAttribute("Parameters")]
			public string		ms_Parameters = null;

			[XmlAttribute("Type")]
			public string		ms_TypeName = null;
			public bool			mb_ExpandParameters = DefaultExpandParameters;

			[XmlIgnore]
			internal Type		Type
			{
				// Mirrors the reader rule: no Type attribute means k_XmlFileConfigurationWriter.
				get { return ms_TypeName == null ? typeof( k_XmlFileConfigurationWriter ) :
					Type.GetType( ms_TypeName, true ); }
			}

			[XmlAttribute("ExpandParameters")]
			public bool			ExpandParameters
			{
				get { return mb_ExpandParameters; }
				set { mb_ExpandParameters = value; }
			}

			internal string	Parameters
			{
				get
				{
					if( ms_Parameters == null )
					{
						// Same fallback as the reader: "$(ConfigFilePath)" for the default writer,
						// null for a custom writer type without parameters.
						return ms_TypeName == null ? "$(ConfigFilePath)" : null;
					}
					return ms_Parameters;
				}
			}
		}	//-----------------------------------------------------------------------------

		/// <summary>
		/// A value type, so the foreach in Initialize works on copies and changes made there do not
		/// reach the stored array.
		/// </summary>
		public struct r_ConfigurationArguments
		{
			[XmlAttribute("Name")]
			public string						ms_Name;
			[XmlArray("Elements"), XmlArrayItem("Element")]
			public r_ElementArguments[]			mk_Elements;
			[XmlArray("Readers"), XmlArrayItem("Reader")]
			public k_ReaderArguments[]	mk_Readers;
			[XmlElement("Writer")]
			public k_WriterArguments	mk_Writer;

			/// <summary>
			/// One static array with one reader instance is shared by every configuration that
			/// omits Readers, so changing that instance affects them all.
			/// </summary>
			private static readonly k_ReaderArguments[] DefaultReaders =
			{
				new k_ReaderArguments()
			};

			[XmlIgnore]
			internal k_ReaderArguments[] Readers
			{
				get { return mk_Readers == null ? DefaultReaders : mk_Readers; }
			}

			[XmlIgnore]
			internal string Name
			{
				// Configurations without a Name attribute are registered under "Default". Two such
				// entries share that name when added to the manager.
				get { return ms_Name ?? "Default"; }
			}
		}	//-------------------------------------------------------------

		[XmlRoot("Arguments", Namespace="http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
		public class k_Arguments
		{
			[XmlArray("Configurations"), XmlArrayItem("Configuration")]
			public	r_ConfigurationArguments[]	mk_Configurations;

			/// <summary>
			/// Builds the fallback settings: one configuration with no element declarations, one
			/// default-type reader and one default-type writer, both given the application config
			/// file path explicitly.
			/// </summary>
			public static k_Arguments CreateDefault( IEnvironmentDescription ak_Environment, string as_ConfigName )
			{
				var lr_Configuration	= new r_ConfigurationArguments();

				lr_Configuration.ms_Name			= as_ConfigName;
				lr_Configuration.mk_Elements		= new r_ElementArguments[0];
				lr_Configuration.mk_Readers 		= new k_ReaderArguments[1];
				lr_Configuration.mk_Readers[0]	= new k_ReaderArguments();
				// This path overrides the "$(ConfigFilePath)" fallback but still passes through
				// ExpandPath, because ExpandParameters defaults to true.
				lr_Configuration.mk_Readers[0].ms_Parameters = ak_Environment.AppConfigurationFilePath;

				lr_Configuration.mk_Writer		= new k_WriterArguments();
				lr_Configuration.mk_Writer.ms_Parameters		= ak_Environment.AppConfigurationFilePath;

				var lk_Arguments				= new k_Arguments();
				lk_Arguments.mk_Configurations = new r_ConfigurationArguments[1];
				lk_Arguments.mk_Configurations[0] = lr_Configuration;

				return lk_Arguments;
			}
		}
	}
}
