/*
 * Builds a fixed description of the application once, at construction, and then applies or removes
 * it in two ways. The description covers its extension and protocol lists, Progid, Name,
 * executable path, open and browse command lines, and icon. RegisterAssociations writes this
 * description as registry keys under a hive the caller passes in. UnregisterAssociations removes
 * the main keys and a linking value from that hive. RegisterOEMAssociations and
 * UnregisterOEMAssociations hand one precomputed association list to XmlAssociationManipulator,
 * working on a file in the system directory. Every field is readonly and set in the constructor,
 * so all methods read the same values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Microsoft.Win32;

using GarmeVan.Common.Contracts.Service;
using GarmeVan.Service.Utils;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceApplicationEntry : IGarmeVanServiceApplicationEntry
	{
		/// <summary>
		/// Holds one association per extension and then one per protocol, in array order. All of
		/// them share Progid and Name, and both OEM methods reuse the array.
		/// </summary>
		private readonly XmlAssociationManipulator.Association[] associations;

		private readonly string associationsFilePath;

		private readonly string progid;

		private readonly string openCommand;

		private readonly string browseCommand;

		private readonly string icon;

		private readonly string name;

		private readonly string executableName;

		private readonly string[] extensions;

		private readonly string[] protocols;

		/// <summary>
		/// Every path starts from the entry assembly's directory, so Assembly.GetEntryAssembly()
		/// must return an assembly here.
		/// </summary>
		public GarmeVanServiceApplicationEntry(JsonRPC.IMessageHandler messageHandler)
		{
		    var extensions = new[]
		                {
                            NameLookup.ik(-1735654215),
                            NameLookup.ik(-1735654258),
                            NameLookup.ik(-1735654270),
                            NameLookup.ik(-1735654251),
                            NameLookup.ik(-1735654166),
                            NameLookup.ik(-1735654147),
                            NameLookup.ik(-1735654159),
                            NameLookup.ik(-1735654202),
                        };
		    this.extensions = extensions;
            var protocols = new[]
                         {
                             NameLookup.ik(-1735654181),
                             NameLookup.ik(-1735654191),
                             NameLookup.ik(-1735654362),
                             NameLookup.ik(-1735654342),
                             NameLookup.ik(-1735654352),
                             NameLookup.ik(-1735654397),
                             NameLookup.ik(-1735654375),
                             NameLookup.ik(-1735654290),
                             NameLookup.ik(-1735654301),
                             NameLookup.ik(-1735654279),
                             NameLookup.ik(-1735654323),
                             NameLookup.ik(-1735654333),
                             NameLookup.ik(-1735654311),
                         };

		    this.protocols = protocols;
			// FileInfo only builds the path from the directory and a looked-up file name. It does
			// not require the file to exist.
			var fileInfo = new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), NameLookup.ik(-1735653972)));
			this.progid = NameLookup.ik(-1735654005);
			this.name = NameLookup.ik(-1735653993);
			this.executableName = fileInfo.Name;
			// Both command lines put the full executable path between the same looked-up prefix
			// and a different looked-up suffix, so they differ only at the end.
			this.openCommand = NameLookup.ik(-1735653913) + fileInfo.FullName + NameLookup.ik(-1735653889);
			this.browseCommand = NameLookup.ik(-1735653913) + fileInfo.FullName + NameLookup.ik(-1735653939);
			this.icon = fileInfo.FullName + NameLookup.ik(-1735653927);
			this.associationsFilePath = Path.Combine(GetSystemDirectory(), NameLookup.ik(-1735653936));
			// This must run after Progid and Name are assigned, because CreateAssociation reads
			// both. For example, the 8 extensions and 13 protocols give 21 associations.
			this.associations = (from x in extensions.Concat(protocols)
				select CreateAssociation(x)).ToArray();
			// A null handler skips registration. Registering last lets the handler see a fully
			// initialised instance.
			if (messageHandler != null)
			    messageHandler.RegisterInstance(this);
		}

		public IEnumerable<string> Extensions => this.extensions;

		public IEnumerable<string> Protocols => this.protocols;

		public string Progid => this.progid;

		public string OpenCommand => this.openCommand;

		public string BrowseCommand => this.browseCommand;

		public string Icon => this.icon;

		public string Name => this.name;

		public string ExecutableName => this.executableName;

		/// <summary>
		/// CreateSubKey opens keys that already exist and SetValue overwrites, so running this
		/// twice on the same hive rewrites values rather than duplicating them.
		/// </summary>
		public void RegisterAssociations(RegistryKey baseHive)
		{
		    // The key name is a looked-up prefix plus Progid. Its default value and subkeys hold
		    // the icon path, Name and OpenCommand.
		    using (var key = baseHive.CreateSubKey(NameLookup.ik(-1735654129) + Progid))
		    {
		        key.SetValue(string.Empty, NameLookup.ik(-1735654121));
		        key.SetValue(NameLookup.ik(-1735654023), NameLookup.ik(-1735653993));
		        using (var key2 = key.CreateSubKey(NameLookup.ik(-1735654076)))
		        {
		            key2.SetValue(string.Empty, Icon);
		        }

		        using (var key3 = key.CreateSubKey(NameLookup.ik(-1735654062)))
		        {
		            key3.SetValue(NameLookup.ik(-1735653728), NameLookup.ik(-1735653753));
		            key3.SetValue(NameLookup.ik(-1735653741), NameLookup.ik(-1735653642));
		            key3.SetValue(NameLookup.ik(-1735653587), Icon);
		            key3.SetValue(NameLookup.ik(-1735653577), Name);
		            key3.SetValue(NameLookup.ik(-1735654023), NameLookup.ik(-1735653993));
		        }

		        using (var key4 = key.CreateSubKey(NameLookup.ik(-1735653631)))
		        {
		            key4.SetValue(string.Empty, OpenCommand);
		        }
		    }
		    // This key records the executable name and maps each extension and protocol to Progid.
		    // Each item becomes a value name whose data is Progid, for example 8 extension values
		    // and 13 protocol values.
		    using (var key5 = baseHive.CreateSubKey(NameLookup.ik(-1735653528)))
		    {
		        key5.SetValue(NameLookup.ik(-1735653741), NameLookup.ik(-1735653642));
		        key5.SetValue(NameLookup.ik(-1735653587), Icon);
		        key5.SetValue(NameLookup.ik(-1735653577), Name);
		        using (var key6 = key5.CreateSubKey(NameLookup.ik(-1735653542)))
		        {
		            key6.SetValue(NameLookup.ik(-1735655254), ExecutableName);
		        }
		        using (var key7 = key5.CreateSubKey(NameLookup.ik(-1735655246)))
		        {
		            int i = 0;
		            while (i < extensions.Length)
		            {
		                string key = extensions[i];
		                key7.SetValue(key, Progid);
		                i++;
		            }
		        }
		        using (var key8 = key5.CreateSubKey(NameLookup.ik(-1735655269)))
		        {
		            for (int j = 0; j < protocols.Length; j++)
		            {
		                string protocol = protocols[j];
		                key8.SetValue(protocol, Progid);
		            }
		        }
		    }
		    // The value named after Name holds the same looked-up path as the key opened above,
		    // which links the two.
		    using (var key10 = baseHive.CreateSubKey(NameLookup.ik(-1735655195)))
		    {
		        key10.SetValue(Name, NameLookup.ik(-1735653528));
		    }
		    // This key is named after the executable file and points at BrowseCommand, not
		    // OpenCommand.
		    using (var key11 = baseHive.CreateSubKey(NameLookup.ik(-1735655201) + ExecutableName))
		    {
		        key11.SetValue(string.Empty, Name);
		        using (var key12 = key11.CreateSubKey(NameLookup.ik(-1735654076)))
		        {
		            key12.SetValue(string.Empty, Icon);
		        }
		        using (var key13 = key11.CreateSubKey(NameLookup.ik(-1735653631)))
		        {
		            key13.SetValue(string.Empty, BrowseCommand);
		        }
		    }
		    using (var key14 = baseHive.CreateSubKey(NameLookup.ik(-1735655371)))
		    {
		        foreach (string item in Extensions)
		        {
		            // Each extension gets a subkey holding a value named Progid with empty data.
		            // Each protocol gets a subkey whose default value is OpenCommand.
		            using (RegistryKey registryKey = key14.CreateSubKey(item + NameLookup.ik(-1735655394)))
		            {
		                registryKey.SetValue(Progid, string.Empty);
		            }
		        }
		        foreach (string protocol in Protocols)
		        {
		            using (RegistryKey registryKey2 = key14.CreateSubKey(protocol + NameLookup.ik(-1735655321)))
		            {
		                registryKey2.SetValue(string.Empty, OpenCommand);
		            }
		        }
		    }
		}

		/// <summary>
		/// Every delete tolerates missing keys and values, so this can run on a hive where
		/// registration never happened.
		/// </summary>
		public void UnregisterAssociations(RegistryKey baseHive)
		{
		    using (var key = baseHive.CreateSubKey(NameLookup.ik(-1735655347)))
		    {
		        key.DeleteValue(NameLookup.ik(-1735654978), throwOnMissingValue: false);
		    }

		    baseHive.DeleteSubKeyTree(NameLookup.ik(-1735654129) + Progid, throwOnMissingSubKey: false);
		    baseHive.DeleteSubKeyTree(NameLookup.ik(-1735653528), throwOnMissingSubKey: false);
		    // OpenSubKey returns null when the key is absent, which is why the delete uses a
		    // null-conditional call.
		    using (var key2 = baseHive.OpenSubKey(NameLookup.ik(-1735655195), writable: true))
		    {
		        key2?.DeleteValue(Name, throwOnMissingValue: false);
		    }
		}

		/// <summary>
		/// Each call builds a new manipulator over the same file path and association array.
		/// </summary>
		public void RegisterOEMAssociations()
		{
		    new XmlAssociationManipulator(this.associationsFilePath, this.associations).ApplyChanges();
		}

		public void UnregisterOEMAssociations()
		{
		    new XmlAssociationManipulator(this.associationsFilePath, this.associations).RevertChanges();
		}

		private string GetSystemDirectory()
		{
			return Environment.SystemDirectory;
		}

		/// <summary>
		/// Reads Progid and Name, so it can only give correct results after the constructor has
		/// assigned them.
		/// </summary>
		private XmlAssociationManipulator.Association CreateAssociation(string extension)
		{
		    return new XmlAssociationManipulator.Association(extension, Progid, Name);
		}
	}
}
