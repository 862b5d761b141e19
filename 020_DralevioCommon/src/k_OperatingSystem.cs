/*
 * Classifies a Windows installation from a framework OperatingSystem value, a processor
 * architecture and a product type, and builds readable product, service pack and version strings
 * from them. A constructor takes the product type in one of three ways: given directly, parsed
 * from a display name, or left at the enum default. It then uses the type's server classification
 * to pick an e_WindowsVersion through MakeWindowsVersion, and keeps the results in read-only
 * fields. ProductName, ServicePack and VersionString are recomputed from those fields on every
 * read, and ToString joins them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Dralevio.Common
{
	public class k_OperatingSystem : IOperatingSystem
	{
		/// <summary>
		/// The constructor rejects null here, so every getter can dereference it; Platform,
		/// Version, the service pack and non-NT product names all come from it.
		/// </summary>
		private readonly OperatingSystem _operatingSystem;
		private readonly e_WindowsVersion _windowsVersion;
		private readonly e_ProcessorArchitecture _architecture;
		private readonly e_WindowsProductType _productType;


		/// <summary>
		/// Server test by version, used when rendering product type names; the constructor instead
		/// takes its server flag from the product type overload below.
		/// </summary>
		internal static bool IsServer(e_WindowsVersion version)
		{
			return version == e_WindowsVersion.Win2003 || version == e_WindowsVersion.Win2008 || version == e_WindowsVersion.Win7Server || version == e_WindowsVersion.Win2012 ||
				version == e_WindowsVersion.Win2012RC2 || version == e_WindowsVersion.Win2016 || version == e_WindowsVersion.WinServer;
		}


		/// <summary>
		///   The method creates Windows version by version string returned by System.Environment.OSVersion plus the specified IsServer flag, which
		///   can be determined by reading product name (ProductName, System.Environment.OSVersion.VersionString, GetProductInfo)
		/// </summary>
		public static e_WindowsVersion MakeWindowsVersion(PlatformID platform, Version version, bool isServer)
		{
			if (version == null) return e_WindowsVersion.Unknown;

			// The major number selects the family; the minor, the build, the platform and isServer
			// only refine the result within it.
			switch (version.Major)
			{

				// Windows 4.0 family

				case 0:
					return e_WindowsVersion.All;

				case 1:
				case 2:
				case 3:
					return e_WindowsVersion.Unknown;

				// Under Win32NT any 4.x gives WinNT; otherwise the minor picks 95, 98 or ME, and
				// any other minor gives Unknown.
				case 4:                                                     // Windows NT or Windows 95
					if (platform == PlatformID.Win32NT)
						return e_WindowsVersion.WinNT;

					switch (version.Minor)
					{
						case 0:
							return e_WindowsVersion.Win95;

						case 10:
							return e_WindowsVersion.Win98;

						case 90:
							return e_WindowsVersion.WinME;
					}
					return e_WindowsVersion.Unknown;


				// Windows 5.0 family

				case 5:                                                     // Windows 2000, Windows Server, Windows XP, Windows Server 2003, Windows 2003 x64
					switch (version.Minor)
					{
						case 0:
							return e_WindowsVersion.Win2000;

						case 1:
							return e_WindowsVersion.WinXP;

						// Minors 0 and 1 ignore isServer; a higher minor such as 5.2 gives WinXP
						// on a client and Win2003 on a server.
						default:
							if (!isServer)
								return e_WindowsVersion.WinXP;
							else
								return e_WindowsVersion.Win2003;
					}

				// Windows 7 and Up family

				case 6:

					switch (version.Minor)
					{
						case 0:                                                 // Windows Vista, Windows Server 2008
							if (isServer == false)
								return e_WindowsVersion.WinVista;
							else
								return e_WindowsVersion.Win2008;

						case 1:                                                 // Windows 7, Windows Server 2008 R2
							if (isServer == false)
								return e_WindowsVersion.Win7;
							else
								return e_WindowsVersion.Win7Server;

						case 2:                                                 // Windows 8, Windows Server 2012
							if (isServer == false)
								return e_WindowsVersion.Win8;
							else
								return e_WindowsVersion.Win2012;

						case 3:                                                 // Windows 8.1, Windows Server 2012 R2
							if (isServer == false)
								return e_WindowsVersion.Win8_1;
							else
								return e_WindowsVersion.Win2012RC2;

						default:
							if (isServer == false)
								return e_WindowsVersion.Win7;
							else
								return e_WindowsVersion.Win7Server;
					}

				case 10:                                                    // Windows 10 / Windows 11, Windows Server 2016 or greater
					// For example, 10.0.22000 gives Win11 or WinServer and 10.0.19045 gives Win10
					// or Win2016; a build of exactly 20000 still falls in the lower pair.
					if (version.Build > 20000)                              // Windows 11 stats this build number!
					{
						if (isServer == false)
							return e_WindowsVersion.Win11;
						else
							return e_WindowsVersion.WinServer;
					}
					else
					{
						if (isServer == false)
							return e_WindowsVersion.Win10;
						else
							return e_WindowsVersion.Win2016;
					}

				// Majors 7 to 9 and above 10 fall back to the Windows 7 pair, as do 6.x minors
				// above 3.
				default:
					if (isServer == false)
						return e_WindowsVersion.Win7;
					else
						return e_WindowsVersion.Win7Server;
			}
		}


		/// <summary>
		/// A plain string carries no platform, so one is inferred; a null, malformed or single-part
		/// string makes the Version constructor throw, which is reported as Unknown.
		/// </summary>
		public static e_WindowsVersion MakeWindowsVersion(string osVersion, bool isServer)
		{
			try
			{
				Version version = new Version(osVersion);
				// Majors above 4 are NT, and so is a 4.x with build 1381; any other 4.x is
				// Win32Windows, so "4.10.1998" becomes Win98.
				PlatformID platform = (version.Major > 4 || version.Build == 1381) ? PlatformID.Win32NT : PlatformID.Win32Windows;
				return MakeWindowsVersion(platform, version, isServer);
			}
			catch (Exception)
			{
				return e_WindowsVersion.Unknown;
			}
		}


		/// <summary>
		/// Unknown, All and any other unlisted value give null, which ProductName returns
		/// unchanged.
		/// </summary>
		private static string GetBaseProductName(e_WindowsVersion windowsVersion)
		{
			string res;

			switch (windowsVersion)
			{
				case e_WindowsVersion.Win95:
					res = "Microsoft Windows 95";
					break;

				case e_WindowsVersion.Win98:
					res = "Microsoft Windows 98";
					break;

				case e_WindowsVersion.WinME:
					res = "Microsoft Windows ME";
					break;

				case e_WindowsVersion.WinNT:
					res = "Microsoft Windows NT";
					break;

				case e_WindowsVersion.Win2000:
					res = "Microsoft Windows 2000";
					break;

				case e_WindowsVersion.WinXP:
					res = "Microsoft Windows XP";
					break;

				case e_WindowsVersion.Win2003:
					res = "Microsoft Windows Server 2003";
					break;

				case e_WindowsVersion.WinVista:
					res = "Microsoft Windows Vista";
					break;

				case e_WindowsVersion.Win2008:
					res = "Microsoft Windows Server 2008";
					break;

				case e_WindowsVersion.Win7:
					res = "Microsoft Windows 7";
					break;

				case e_WindowsVersion.Win7Server:
					res = "Microsoft Windows Server 7";
					break;

				case e_WindowsVersion.Win8:
					res = "Microsoft Windows 8";
					break;

				case e_WindowsVersion.Win2012:
					res = "Microsoft Windows Server 2012";
					break;

				case e_WindowsVersion.Win8_1:
					res = "Microsoft Windows 8.1";
					break;

				case e_WindowsVersion.Win2012RC2:
					res = "Microsoft Windows Server 2012 RC2";
					break;

				case e_WindowsVersion.Win10:
					res = "Microsoft Windows 10";
					break;

				case e_WindowsVersion.Win2016:
					res = "Microsoft Windows Server 2016";
					break;

				case e_WindowsVersion.Win11:
					res = "Microsoft Windows 11";
					break;

				case e_WindowsVersion.WinServer:
					res = "Microsoft Windows Server";
					break;

				default:
					res = null;
					break;
			}

			return res;
		}


		/// <summary>
		/// The enum default yields an empty string, which ProductName treats as no suffix.
		/// </summary>
		private static string GetProductTypeName(e_WindowsVersion windowsVersion, e_WindowsProductType productType)
		{
			if (productType == default(e_WindowsProductType))
				return string.Empty;

			string res;
			switch (productType)
			{
				case e_WindowsProductType.Web_Server:
					res = "Web Server (full installation)";
					break;
				case e_WindowsProductType.Home_Basic:
				case e_WindowsProductType.Home_Basic_N:
					res = "Home";
					break;
				case e_WindowsProductType.Mobile_Core:
					res = "Mobile";
					break;
				case e_WindowsProductType.Core:
					res = "Home";
					break;
				case e_WindowsProductType.Core_N:
					res = "Home N";
					break;
				case e_WindowsProductType.Core_Countryspecific:
					res = "Home China";
					break;
				case e_WindowsProductType.Core_Singlelanguage:
					res = "Home Single Language";
					break;

				default:
					// Unlisted types use their enum name with underscores turned into spaces, so
					// Standard_Server becomes "Standard Server".
					res = productType.ToString().Replace('_', ' ');
					break;
			}

			// On server versions " Server" becomes " Edition": Standard_Server on Win2008 gives
			// "Standard Edition", and Web_Server gives "Web Edition (full installation)".
			if (IsServer(windowsVersion))
				res = res.Replace(" Server", " Edition");
			return res;
		}


		/// <summary>
		/// Reduces a marketing name to the words of an e_WindowsProductType member and parses it.
		/// For example, "Microsoft Windows Server 2008 R2 Enterprise" drops everything through
		/// "Windows", then " Server", " R2" and " 2008". It then gains " Server" at the end and
		/// parses as Enterprise_Server. Null gives Unknown; leftover words matching no member make
		/// Enum.Parse throw ArgumentException.
		/// </summary>
		public static e_WindowsProductType ParseProductTypeName(string productName)
		{
			if (productName == null)
				return e_WindowsProductType.Unknown;

			int i;
			string str = productName;

			if ((i = str.IndexOf("Windows")) != -1)
				str = str.Substring(i + 7);

			// Only one mark is removed, with the symbol characters checked before "(R)" and
			// "(TM)", so a name with several marks keeps the others.
			char[] chars = new char[] { '®', '™' };
			if ((i = str.IndexOfAny(chars)) != -1)
				str = str.Remove(i, 1);
			else
				if ((i = str.IndexOf("(R)")) != -1)
					str = str.Remove(i, 3);
				else
					if ((i = str.IndexOf("(TM)")) != -1)
						str = str.Remove(i, 4);

			bool isServer = false;
			if ((i = str.IndexOf(" Server")) != -1)
			{
				isServer = true;
				str = str.Remove(i, 7);
			}

			// " Edition" overrides the flag set by " Server": the name counts as a server only if
			// a word starting with 200 or 201 remains.
			if ((i = str.IndexOf(" Edition")) != -1)
			{
				isServer = str.Contains(" 200") || str.Contains(" 201");
				str = str.Remove(i, 8);
			}

			// Server names lose " R2" and the first year found among 2003, 2008, 2012 and 2000,
			// then get " Server" appended to match the *_Server members. Client names lose only
			// the first of " XP", " Vista", " 7 " (spaced on both sides) and " 2000".
			if (isServer)
			{
				if ((i = str.IndexOf(" R2")) != -1)
					str = str.Remove(i, 3);

				if ((i = str.IndexOf(" 2003")) != -1 ||
					(i = str.IndexOf(" 2008")) != -1 ||
					(i = str.IndexOf(" 2012")) != -1 ||
					(i = str.IndexOf(" 2000")) != -1)
					str = str.Remove(i, 5);

				if (str.Length != 0 && !str.Contains(" Server"))
					str += " Server";
			}
			else
				if ((i = str.IndexOf(" XP")) != -1)
					str = str.Remove(i, 3);
				else
					if ((i = str.IndexOf(" Vista")) != -1)
						str = str.Remove(i, 6);
					else
						if ((i = str.IndexOf(" 7 ")) != -1)
							str = str.Remove(i, 3);
						else
							if ((i = str.IndexOf(" 2000")) != -1)
								str = str.Remove(i, 5);

			str = str.Trim();
			// i still holds the last marker search, so doubled spaces left by a removal are
			// collapsed only when that search matched.
			if (i != -1)
				str = str.Replace("  ", " ");

			// An empty remainder means the name held only version words, so "Microsoft Windows
			// 2000" yields Professional and a 2003 or 2008 name yields Standard_Server.
			if (str.Length == 0)
			{
				if (productName.Contains("2000"))
					return isServer ? e_WindowsProductType.Standard_Server : e_WindowsProductType.Professional;
				else
					if (productName.Contains("2003") || productName.Contains("2008"))
						return e_WindowsProductType.Standard_Server;
					else
						return e_WindowsProductType.Unknown;
			}
			else
			{
				// Empty words and words starting with a digit, such as a leftover year, are
				// dropped before spaces become underscores; the parse is case-sensitive.
				str = string.Join(" ", str.Split(' ').Where(w => w.Length != 0 && !char.IsDigit(w[0])).ToArray());
				str = str.Replace(' ', '_');
				return (e_WindowsProductType)Enum.Parse(typeof(e_WindowsProductType), str);
			}
		}


		/// <summary>
		/// The constructor passes this result to MakeWindowsVersion as isServer, so any type not
		/// listed here selects the client member of each version pair.
		/// </summary>
		private static bool IsServer(e_WindowsProductType productType)
		{
			return productType == e_WindowsProductType.Standard_Server ||
				productType == e_WindowsProductType.Datacenter_Server ||
				productType == e_WindowsProductType.Small_Business_Server ||
				productType == e_WindowsProductType.Enterprise_Server ||
				productType == e_WindowsProductType.Datacenter_Server_Core ||
				productType == e_WindowsProductType.Standard_Server_Core ||
				productType == e_WindowsProductType.Enterprise_Server_Core ||
				productType == e_WindowsProductType.Enterprise_Server_IA64 ||
				productType == e_WindowsProductType.Web_Server ||
				productType == e_WindowsProductType.Cluster_Server ||
				productType == e_WindowsProductType.Home_Server ||
				productType == e_WindowsProductType.Storage_Express_Server ||
				productType == e_WindowsProductType.Storage_Standard_Server ||
				productType == e_WindowsProductType.Storage_Workgroup_Server ||
				productType == e_WindowsProductType.Storage_Enterprise_Server ||
				productType == e_WindowsProductType.Server_For_Small_Business ||
				productType == e_WindowsProductType.Small_Business_Server_Premium ||
				productType == e_WindowsProductType.Web_Server_Core ||
				productType == e_WindowsProductType.Medium_Business_Server_Management ||
				productType == e_WindowsProductType.Medium_Business_Server_Security ||
				productType == e_WindowsProductType.Medium_Business_Server_Messaging ||
				productType == e_WindowsProductType.Small_Business_Server_Prime ||
				productType == e_WindowsProductType.Home_Premium_Server ||
				productType == e_WindowsProductType.Server_For_Small_Business_V ||
				productType == e_WindowsProductType.Standard_Server_V ||
				productType == e_WindowsProductType.Datacenter_Server_V ||
				productType == e_WindowsProductType.Enterprise_Server_V ||
				productType == e_WindowsProductType.Datacenter_Server_Core_V ||
				productType == e_WindowsProductType.Standard_Server_Core_V ||
				productType == e_WindowsProductType.Enterprise_Server_Core_V ||
				productType == e_WindowsProductType.Hyper_V ||
				productType == e_WindowsProductType.SB_Solution_Server ||
				productType == e_WindowsProductType.Server_For_SB_Solutions ||
				productType == e_WindowsProductType.Standard_Server_Solutions ||
				productType == e_WindowsProductType.Standard_server_Solutions_Core ||
				productType == e_WindowsProductType.SB_solution_Server_EM ||
				productType == e_WindowsProductType.Server_For_SB_Solutions_EM ||
				productType == e_WindowsProductType.Solution_Embeddedserver ||
				productType == e_WindowsProductType.Essentialbusiness_Server_MGMT ||
				productType == e_WindowsProductType.Essentialbusiness_Server_Addl ||
				productType == e_WindowsProductType.Essentialbusiness_Server_MGMTSVC ||
				productType == e_WindowsProductType.Essentialbusiness_Server_ADDLSVC ||
				productType == e_WindowsProductType.Cluster_Server_V ||
				productType == e_WindowsProductType.Multipoint_Standard_S ||
				productType == e_WindowsProductType.Multipoint_Premium_S ||
				productType == e_WindowsProductType.Standard_Evaluation_S ||
				productType == e_WindowsProductType.Datacenter_Evaluation_Server ||
				productType == e_WindowsProductType.Storage_Workgroup_Evaluation_Server ||
				productType == e_WindowsProductType.Storage_Standard_Evaluation_Server ||
				productType == e_WindowsProductType.Datacenter_A_Server_Core ||
				productType == e_WindowsProductType.Standard_A_Server_Core;
		}

		/// <summary>
		/// The other two constructors delegate here; architecture and product type are stored
		/// unchecked.
		/// </summary>
		public k_OperatingSystem(OperatingSystem operatingSystem, e_ProcessorArchitecture architecture, e_WindowsProductType productType)
		{
			if (operatingSystem == null)
				throw new ArgumentNullException("operatingSystem");

			_operatingSystem = operatingSystem;
			_windowsVersion = MakeWindowsVersion(operatingSystem.Platform, operatingSystem.Version, IsServer(productType));
			_architecture = architecture;
			_productType = productType;
		}


		/// <summary>
		/// Parsing happens first, so this throws whenever ParseProductTypeName does.
		/// </summary>
		public k_OperatingSystem(OperatingSystem operatingSystem, e_ProcessorArchitecture architecture, string displayName)
			: this(operatingSystem, architecture, ParseProductTypeName(displayName))
		{ }


		public k_OperatingSystem(OperatingSystem operatingSystem, e_ProcessorArchitecture architecture)
			: this(operatingSystem, architecture, default(e_WindowsProductType))
		{ }

		#region IOperatingSystem Members



		public string ProductName
		{
			get
			{
				if (_operatingSystem.Platform != PlatformID.Win32NT) return _operatingSystem.VersionString;

				string baseName = GetBaseProductName(_windowsVersion);
				// A version with no base name, such as Unknown, makes the property return null.
				if (String.IsNullOrEmpty(baseName))
					return baseName;

				string productName = GetProductTypeName(_windowsVersion, _productType);
				if (String.IsNullOrEmpty(productName))
					return baseName;

				return baseName + " " + productName;
			}
		}


		public PlatformID Platform
		{
			get { return _operatingSystem.Platform; }
		}


		public Version Version
		{
			get { return _operatingSystem.Version; }
		}


		public e_WindowsProductType ProductType
		{
			get { return _productType; }
		}


		public e_WindowsVersion Type
		{
			get { return _windowsVersion; }
		}


		public e_ProcessorArchitecture Architecture
		{
			get { return _architecture; }
		}


		/// <summary>
		/// 0.0 gives an empty string, a zero minor gives "Service Pack 2", and a nonzero minor
		/// gives "Service Pack 2.1".
		/// </summary>
		public String ServicePack
		{
			get
			{
				Version servicePackVersion = ServicePackVersion;
				if (servicePackVersion.Major <= 0 && servicePackVersion.Minor <= 0)
					return string.Empty;

				if (servicePackVersion.Minor <= 0)
					return "Service Pack " + servicePackVersion.Major;
				else
					return "Service Pack " + servicePackVersion;
			}
		}


		public Version ServicePackVersion
		{
			get
			{
				Version version = _operatingSystem.Version;
				// The service pack is read from Revision: MajorRevision is its high 16 bits and
				// MinorRevision its low 16 bits, so a revision of 65536 gives 1.0.
				int major = version.MajorRevision;

				// An undefined revision is -1, whose high half is also -1, so a version with three
				// or fewer parts reports 0.0.
				if (major == -1)
					return new Version();

				int minor = version.MinorRevision;
				if (minor == -1)
					minor = 0;

				return new Version(major, minor);
			}
		}


		public string VersionString
		{
			get
			{
				try
				{
					// ToString(3) throws ArgumentException on a version with fewer than three
					// parts, and the catch falls back to the full form, such as "6.1".
					return _operatingSystem.Version.ToString(3);
				}
				catch (Exception)
				{
					return _operatingSystem.Version.ToString();
				}
			}
		}

		#endregion


		/// <summary>
		/// A Win32NT 6.1.7601.65536 system on AMD64 with Professional gives "Microsoft Windows 7
		/// Professional Service Pack 1 x64 (6.1.7601)".
		/// </summary>
		public override string ToString()
		{
			string name = ProductName;

			string sp = ServicePack;
			if (!String.IsNullOrEmpty(sp))
				name = name + " " + sp;

			// Intel adds nothing, AMD64 adds " x64", and any other architecture adds its enum
			// name.
			name = name + (_architecture == e_ProcessorArchitecture.Intel ? string.Empty : _architecture == e_ProcessorArchitecture.AMD64 ? " x64" : " " + _architecture.ToString());

			name = name + " (" + VersionString + ")";

			return name;
		}
	}
}
