/*
 * Describes the running application and its host: file and directory paths derived from the
 * application assembly, company, product and version taken from assembly attributes unless set,
 * and two kinds of variables. Process environment variables use %NAME% syntax. User variables use
 * $(Name) and resolve first from a fixed set of built-in aliases, then from a dictionary created
 * on first write, then from SpecialFolder names. ExpandPath chains both expansions and normalises
 * the result to a full path. Constructors fix the assembly first, because the license path,
 * AppName and config path defaults derive from its location.
 */
using Dralevio.Common.FileSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Dralevio.Common
{
	/// <exclude/>
	public class k_EnvironmentDescription : IEditableEnvironmentDescription
	{
		/// <summary>
		/// Stays null for an instance created through CreateTestInstance with null.
		/// </summary>
		private IOperatingSystem? _operatingSystem;

		private bool? _isRunnning32On64;
		private readonly Assembly? _appAssembly;
		private string? _companyName;
		private string? _productName;
		private Version? _productVersion;
		private string? _appCommonDataDirectory;
		private string? _appConfigurationFilePath;
		/// <summary>
		/// Null until the first write. Readers check for null instead of forcing creation, while
		/// writers go through UserVariables, which creates it once.
		/// </summary>
		private volatile Dictionary<string, string>? _userVariables;

		/// <summary>
		/// Looks only at attributes declared directly on the assembly (inherit false) and returns
		/// the first one that casts to T. Otherwise attribute is default and the result is false.
		/// </summary>
		private static bool TryFindAssemblyAttribute<T>( Assembly appAssembly, out T? attribute ) where T : Attribute
		{
			var attrs = appAssembly.GetCustomAttributes( typeof( T ), false );
			for( var nIt = 0; nIt != attrs.Length; ++nIt )
			{
				attribute = attrs[ nIt ] as T;
				if( attribute is not null )
					return true;
			}

			attribute = default;

			return false;
		}

		/// <summary>
		/// For unit testing purposes this method records the caller's assembly
		/// and invokes the protected constructor.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static k_EnvironmentDescription CreateTestInstance( IOperatingSystem? operatingSystem ) =>
			new( Assembly.GetCallingAssembly(), operatingSystem );
		/// <summary>
		/// Falls back to the calling assembly when GetEntryAssembly returns null.
		/// </summary>
		public k_EnvironmentDescription( IOperatingSystem operatingSystem ) : this( Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(), operatingSystem )
		{
		}
		/// <summary>
		/// _appAssembly is assigned before anything reads AppFilePath. For example, a location of
		/// C:\App\Tool.exe gives the license path C:\App\Tool.exe.license and AppName "Tool".
		/// </summary>
		protected k_EnvironmentDescription( Assembly entryAssembly, IOperatingSystem? operatingSystem )
		{
			_appAssembly		= entryAssembly;
			_operatingSystem	= operatingSystem;

			//--- Globals compatibility ---
			AppLicenseFilePath = AppFilePath + ".license";
			AppDirectory = AppDomain.CurrentDomain.BaseDirectory;
			AppName = Path.GetFileNameWithoutExtension( AppFilePath );

			//--- $(Vars) ---
			lock( typeof( Environment ) )
			{
				// Checking and adding happen under one lock, because AddEnvironmentVariable throws
				// if the variable already exists. Two instances constructed concurrently would
				// otherwise both try to add CommonDocuments. An already defined value is left
				// untouched.
				if( !HasEnvironmentVariable( "CommonDocuments" ) )
					AddEnvironmentVariable( "CommonDocuments", Environment.GetFolderPath( Environment.SpecialFolder.CommonDocuments ) );
			}
		}
		/// <summary>
		/// A null appDirectory keeps the AppDomain base directory set by the chained constructor.
		/// </summary>
		private k_EnvironmentDescription( IOperatingSystem operatingSystem, string appDirectory )
			: this( Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly(), operatingSystem )
		{
			if( appDirectory is not null )
				AppDirectory	= appDirectory;
		}
		/// <summary>
		/// Explicit values take precedence over assembly attributes. Passing null leaves the lazy
		/// attribute lookup in the getters in effect.
		/// </summary>
		public k_EnvironmentDescription( IOperatingSystem operatingSystem, string companyName, string productName, Version productVersion, string appDirectory ) : this( operatingSystem, appDirectory )
		{
			_companyName		= companyName;
			_productName		= productName;
			_productVersion		= productVersion;
		}

		/// <summary>
		/// CompareExchange installs a new dictionary only if the field is still null. Two racing
		/// threads therefore both end up using the single winning instance.
		/// </summary>
		private Dictionary<string, string> UserVariables
		{
			get
			{
				var userVariables = _userVariables;
				if( userVariables is null )
				{
					Interlocked.CompareExchange( ref _userVariables, new Dictionary<string, string>(), null );
					userVariables = _userVariables;
				}
				return userVariables;
			}
		}

		//--- Globals compatibility ---
		public string ComputerName => Environment.MachineName;

		//---------------------------------------------------------------------
		/// <see cref="IOperatingSystem"/>
		//---------------------------------------------------------------------
		public IOperatingSystem OperatingSystem => _operatingSystem;

		/// <see cref="IOperatingSystem.IsRunning64"/>
		//---------------------------------------------------------------------
		public bool IsRunning64 => IntPtr.Size == 8;

		/// <see cref="IOperatingSystem.WindowsDirectory"/>
		//---------------------------------------------------------------------
		public string WindowsDirectory
		{
			//---------------------------------------------------------------------
			get
			{
				var systemRootPath = Environment.GetEnvironmentVariable("SystemRoot");
				// Uses the SystemRoot variable when set and non-empty. Otherwise it takes the
				// parent directory of Environment.SystemDirectory.
				return !string.IsNullOrEmpty( systemRootPath ) ? systemRootPath.RemoveEnd( Path.DirectorySeparatorChar ) : Path.GetDirectoryName(Environment.SystemDirectory);
			}
		}

		/// <see cref="IOperatingSystem.SystemDirectory"/>
		//---------------------------------------------------------------------
		public string SystemDirectory { get { return Environment.SystemDirectory; } }

		/// <see cref="IOperatingSystem.TempDirectory"/>
		//---------------------------------------------------------------------
		public string TempDirectory { get { return Path.GetTempPath().RemoveEnd( Path.DirectorySeparatorChar ); } }

		//---------------------------------------------------------------------
		public string GetDirectory( SpecialFolder specialFolder, SpecialFolderOption folderOption )
		{
			// The cast relies on SpecialFolder having the same numeric values as
			// Environment.SpecialFolder.
			return Environment.GetFolderPath( (Environment.SpecialFolder) specialFolder ).RemoveEnd( Path.DirectorySeparatorChar );
		}
		public string GetDirectory( Environment.SpecialFolder specialFolder )
		{
			return Environment.GetFolderPath( specialFolder ).RemoveEnd( Path.DirectorySeparatorChar );
		}

		/// <see cref="IOperatingSystem.CurrentUserDomainName"/>
		//---------------------------------------------------------------------
		public string CurrentUserDomainName { get { return Environment.UserDomainName.ToUpper(); } }

		/// <see cref="IOperatingSystem.CurrentUserName"/>
		public string CurrentUserName { get { return Environment.UserName; } }

		//---------------------------------------------------------------------
		public bool HasEnvironmentVariable(string name)
		{
			// A variable counts as present whenever the process-level lookup returns a non-null
			// value.
			return Environment.GetEnvironmentVariable(name) != null;
		}
		public void AddEnvironmentVariable( string name, string value )
		{
			// Unlike SetEnvironmentVariable, this refuses to overwrite an existing variable.
			if( HasEnvironmentVariable( name ) )
				throw new ArgumentException( "Variable %" + name + "% already defined", "name" );
			Environment.SetEnvironmentVariable( name, value );
		}

		/// <summary>
		/// Any text with two percent signs and at least one character between them matches, e.g.
		/// "50% and 60%", so this is a quick check rather than a parse of variable names.
		/// </summary>
		public bool ContainsEnvironmentVariables( string value ) { return Regex.IsMatch( value, "%.+%" ); }
		public void SetEnvironmentVariable( string name, string value ) { Environment.SetEnvironmentVariable( name, value ); }
		public void RemoveEnvironmentVariable( string name ) { Environment.SetEnvironmentVariable( name, null ); }
		public string GetEnvironmentVariable( string name ) { return Environment.GetEnvironmentVariable( name ); }
		public string GetEnvironmentVariable( string name, EnvironmentVariableTarget variableTarget ) { return Environment.GetEnvironmentVariable( name, variableTarget ); }

		public string ExpandEnvironmentVariables( string value ) { return Environment.ExpandEnvironmentVariables( value ); }

		//---------------------------------------------------------------------
		public bool ContainsUserVariables( string value ) { return Regex.IsMatch( value, @"\$\(.+\)" ); }
		/// <summary>
		/// Consults only the dictionary, not the built-in aliases or special folders, and returns
		/// false without creating the dictionary when nothing has been stored yet.
		/// </summary>
		public bool HasUserVariable( string name )
		{
			if( _userVariables is null ) return false;
			lock( _userVariables ) { return _userVariables.ContainsKey( name );  }
		}
		/// <summary>
		/// Overwrites an existing entry. Locking through UserVariables guarantees _userVariables
		/// exists before it is indexed.
		/// </summary>
		public void SetUserVariable( string name, string value )
		{
			if( value is null )	throw new ArgumentNullException( "value" );
			ValidateVariableName( name );
			lock( UserVariables ) { _userVariables[ name ] = value; }
		}
		/// <summary>
		/// Dictionary.Add throws ArgumentException if the name is already stored, unlike
		/// SetUserVariable.
		/// </summary>
		public void AddUserVariable( string name, string value )
		{
			if( value is null )	throw new ArgumentNullException( "value" );
			ValidateVariableName( name );

			lock (UserVariables)
			{
				_userVariables.Add( name, value );
			}
		}
		/// <summary>
		/// Does nothing when no user variable was ever stored.
		/// </summary>
		public void RemoveUserVariable( string name ) { if( _userVariables is not null ) { lock( _userVariables ) { _userVariables.Remove( name ); } } }
		/// <summary>
		/// Resolution order is built-in aliases, then stored variables, then SpecialFolder names.
		/// The switch is case-sensitive, and a stored variable named like a built-in alias (e.g.
		/// "AppDir") is never reached.
		/// </summary>
		public virtual bool TryGetUserVariable( string name, out string? value )
		{
			switch(name)
			{
				case "AppFullPath":
				case "AppFilePath":
				case "ApplicationFilePath":
					value = AppFilePath;
					return true;
				case "AppDir":
				case "AppPath":
				case "AppDirectory":
				case "ApplicationDirectory":
					value = AppDirectory;
					return true;
				case "AppFileName":
				case "ApplicationFileName":
				case "AppFile":
					value = AppFileName;
					return true;
				case "AppName":
				case "ApplicationName":
					value = AppName;
					return true;
				case "ConfigFilePath":
				case "ConfigurationFilePath":
				case "AppConfigFilePath":
				case "AppConfigurationFilePath":
				case "ApplicationConfigurationFilePath":
					value = AppConfigurationFilePath;
					return true;
				case "LicFilePath":
				case "AppLicFilePath":
				case "AppLicenseFilePath":
				case "ApplicationLicenseFilePath":
					value = AppLicenseFilePath;
					return true;
				case "AppVer":
				case "ApplicationVersion":
				case "AppVersion":
					value = AppVersion.ToString();
					return true;
				case "ProductName":
				case "Product":
					value = ProductName;
					return true;
				case "ProductVersion":
				case "ProductVer":
					value = ProductVersion.ToString();
					return true;
				case "CompanyName":
				case "Company":
					value = CompanyName;
					return true;
				case "UserProfile":
				case "UserProfilePath":
				case "User":
					// Returns true even when the UserProfile environment variable is absent, with
					// value null.
					value = Environment.GetEnvironmentVariable("UserProfile");
					return true;
				case "AppCommonDataDirectory":
				case "ApplicationCommonDataDirectory":
					value = AppCommonDataDirectory;
					return true;
				case "Temp":
				case "Tmp":
				case "TempDirectory":
					value = TempDirectory;
					return true;
			}

			// Check from hash-table
			var userVariables = _userVariables;
			// The field is read once into a local so the null check and the lock use the same
			// instance.
			if( userVariables is not null )
			{
				lock( userVariables ) { if( userVariables.TryGetValue( name, out value ) ) return true; }
			}

			// Check enum
			try
			{
				// A name that is not a SpecialFolder member makes Enum.Parse throw. The catch
				// traces it and falls through to returning false, as it also does if GetDirectory
				// throws.
				var specialFolder	= (SpecialFolder)Enum.Parse( typeof( SpecialFolder ), name );
				value				= GetDirectory( specialFolder, SpecialFolderOption.None );
				return true;
			}
			catch
			{
				Trace.TraceInformation( "k_EnvironmentDescription: unknown variable $(" + name + ")" );
			}

			value = null;
			return false;
		}
		/// <summary>
		/// Turns an unresolvable name into an ArgumentException instead of a false result.
		/// </summary>
		public string GetUserVariable( string name )
		{
			string? value;
			if( !TryGetUserVariable( name, out value ) )
				throw new ArgumentException( "Unknown variable $(" + name + ")", "name" );

			return value;
		}
		//---------------------------------------------------------------------
		public string? ExpandUserVariables( string? value )
		{
			//---
			// Iterate below until $(
			//---
			var index = 0;
			// The length check requires at least one character after "$(". A "$(" among the last
			// two characters ends the loop and is left as text.
			while((index = value.IndexOf("$(", index, StringComparison.Ordinal)) != -1 && index < value.Length - 2)
			{
				//---
				// Find allowed name (starting with letter)
				//---
				var i = index + 2;
				// Names must start with a letter and may continue with letters, digits or '_'. The
				// scan stops at the first other character, which must be ')'.
				var isMatch = Char.IsLetter(value[i]);
				if(isMatch)
					while(i < value.Length - 1 && (Char.IsDigit(value[i]) || Char.IsLetter(value[i]) || value[i] == '_')) ++i;
				// When the scan reaches the last character without meeting a non-name character,
				// that last character itself must be ')'.
				isMatch &= value[i] == ')';

				//---
				// Not valid $ expansion
				// (do not expand, move past the found $(
				//---
				if(isMatch is false)
				{
					// Invalid forms such as "$(1x)" or "$(a b)" are skipped by moving just past
					// "$(" so later occurrences are still found.
					index += 2;
					continue;
				}

				var ei = i;
				// For "$(AppName)\x", index is 0 and ei is 9, so the name is the 7 characters
				// "AppName".
				var varName = value.Substring(index + 2, ei - index - 2);

				//---
				// Replace with the value provided
				//---
				if(TryGetUserVariable(varName, out var replacementValue))
				{
					// Continuing the example with AppName "Tool", the text becomes "Tool\x". A
					// null replacement concatenates as empty text.
					value = value.Substring(0, index) + replacementValue + value.Substring(ei + 1);
					// Index moves past the inserted value (here to 4), so a replacement that
					// itself contains "$(" is not expanded again.
					index += replacementValue?.Length ?? 0;
				}
				else
				{
					// Unknown variables stay in the text verbatim, and scanning resumes after
					// their closing parenthesis.
					index = ei + 1;
				}
			}

			return value;
		}

		/// <summary>
		/// ExpandPath tries to build a path out of whatever is passed.
		/// Expandable strings are accepted and user variables are allowed.
		/// File URI is also acceptable.
		/// </summary>
		public string ExpandPath( string path )
		{
			// Environment variables are expanded first, so a %VAR% whose value contains $(Name) is
			// then expanded as a user variable.
			path = ExpandEnvironmentVariables( path );
			// ExpandUserVariables returns the same reference when it made no replacement. In that
			// case the path is returned as is, without full-path normalisation.
			var expandedPath = ExpandUserVariables( path );

			//---------------------
			if( ReferenceEquals( expandedPath, path ) ) return path;
			//---------------------

			try
			{
				// Relative results are resolved against the current directory.
				return Path.GetFullPath( expandedPath );
			}
			catch
			{
				//---
				// Try to restore the path straight
				//---

				expandedPath = expandedPath.Replace( @"\\", @"\" );
				// If GetFullPath rejects the text, doubled backslashes are collapsed. A rooted
				// result is returned directly, otherwise it is joined to the current directory.
				if( Path.IsPathRooted( expandedPath ) ) return expandedPath;
				return Path.Combine( Path.GetFullPath( "." ), expandedPath );
			}
		}

		public string AppCommandLine { get { return Environment.CommandLine; } }
		public string[] AppCommandLineArguments { get { return Environment.GetCommandLineArgs(); } }
		public string AppFileName { get { return Path.GetFileName( AppFilePath ); } }
		public string AppFilePath { get { return _appAssembly.Location; } }

		public Version AppVersion { get { return _appAssembly.GetName().Version; } }
		public string CompanyName
		{
			get
			{
				// Null means not yet looked up. When the attribute is missing the field stays null
				// and the lookup repeats on every get.
				if( _companyName is null && TryFindAssemblyAttribute( _appAssembly, out AssemblyCompanyAttribute? attribute ) )
					_companyName = attribute.Company;
				return _companyName;
			}

			set { _companyName = value; }
		}
		public string ProductName
		{
			get
			{
				if( _productName is null && TryFindAssemblyAttribute( _appAssembly, out AssemblyProductAttribute? attribute ) )
					_productName = attribute.Product;
				return _productName;
			}

			set { _productName = value; }
		}
		public Version ProductVersion
		{
			get
			{
				if( _productVersion is null )
				{
					// A Version string that cannot be parsed makes new Version throw. Without the
					// attribute the assembly version is used and cached.
					if( TryFindAssemblyAttribute( _appAssembly, out AssemblyProductVersionAttribute? attribute ) )
						_productVersion = new Version( attribute.Version );
					else
						_productVersion = AppVersion;
				}
				return _productVersion;
			}

			set { _productVersion = value; }
		}

		//--- Implements IDeveloperComponents.Globals only
		//    for backward compatibility ---
		public string AppName { get; set; }

		public string AppDirectory { get; set; }
		public string AppConfigurationFilePath
		{
			// Unless set, this is the assembly file name plus ".config" in AppDirectory, e.g.
			// Tool.exe gives Tool.exe.config. Setting null restores that default.
			get { return _appConfigurationFilePath ?? Path.Combine( AppDirectory, Path.GetFileName( AppFilePath ) + ".config" ); }
			set { _appConfigurationFilePath = value; }
		}
		public string AppLicenseFilePath { get; set; }
		public string AppCommonDataDirectory
		{
			get
			{
				// Recomputed on every get. The default combines the CommonApplicationData folder,
				// which is not a built-in alias and so resolves through stored variables or
				// SpecialFolder names, with CompanyName and ProductName.
				return _appCommonDataDirectory is null
					? ExpandPath( "$(CommonApplicationData)\\$(CompanyName)\\$(ProductName)" )
					: ExpandPath( _appCommonDataDirectory.RemoveEnd( Path.DirectorySeparatorChar ) );
			}
			set { _appCommonDataDirectory = value; }
		}

		//---------------------------------------------------------------------
		private static void ValidateVariableName( string name )
		{
			// Allows a leading '_', but ExpandUserVariables only recognises names starting with a
			// letter. Such a variable can be stored and read by name but not expanded from $(...)
			// text.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Variable name is null or empty");
			}

			if (Char.IsDigit(name[0]))
			{
				throw new ArgumentException("Invalid variable name. Digit at the first position is not allowed.");
			}

			//---
			// Each character must be a letter, number,
			// or one of {'_'}.
			//---
			if(!name.All(it => Char.IsDigit(it) || Char.IsLetter(it) || it == '_'))
			{
				throw new ArgumentException("Invalid variable name. Digit at the first position is not allowed.");
			}
		}
	}
}
