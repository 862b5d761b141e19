/*
 * Stores file properties whose numeric value is at or above a threshold as XML in a companion
 * stream named after the file's full path plus ":properties", and reads them back. Load and Save
 * both filter the requested properties the same way, then resolve the same stream name through the
 * injected IFileSystem. Both use the nested StoredProperties type for the XML layout. Load reads
 * the stream and copies matching stored values onto the file info. Save merges the file info's
 * current values into whatever the stream already holds and rewrites the stream in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dralevio.Common.IO;
using Dralevio.Common.Tools;

namespace Dralevio.Common.FileSystem
{
	///<summary>Provides basic auto load and save for custom properties and data streams.</summary>
	public class CustomPropertyProvider : IFilePropertyProvider
	{
		/// <summary>
		/// Only properties whose ushort value is greater than or equal to this one are handled;
		/// lower values are left to other providers.
		/// </summary>
		private const e_FileProperty SupportedMin = e_FileProperty.MaskedMax;
		private readonly IFileSystem fileSystem;

		///<summary>Creates a new instance of the <see cref="CustomPropertyProvider"/> provider.</summary>
		public CustomPropertyProvider(IFileSystem fileSystem)
		{
			if (fileSystem == null)
				throw new ArgumentNullException("fileSystem");

			this.fileSystem = fileSystem;
		}

		///<summary>Loads custom and new properties or data streams from the specified file.</summary>
		public void Load(IFileInfo ak_FileInfo, string as_SrcPhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			// This is a deferred query, so each later use (Any, the foreach) filters ak_Properties
			// again.
			var lk_Supported = ak_Properties.Where(prop => (ushort) prop >= (ushort) SupportedMin);
			if (!lk_Supported.Any())
				return;

			string streamName = fileSystem.GetFullPath(ak_FileInfo) + ":properties";
			var lk_Serializer = new XmlSerializer(typeof(StoredProperties));
			Dictionary<int, string> lk_StoredProperties;

			// Any SystemException while opening or deserializing the stream makes Load return
			// without touching the file info. That covers a missing stream, malformed XML, and
			// duplicate PropertyKey entries that make ToDictionary throw.
			try {
				using (var lk_Stream = fileSystem.OpenRead(streamName))
					lk_StoredProperties = ((StoredProperties) lk_Serializer.Deserialize(lk_Stream)).Properties.ToDictionary(prop => prop.PropertyKey, prop => prop.Value);
			}
			catch (SystemException) {
				return;
			}

			string ls_StoredProperty;
			foreach (var lk_Property in lk_Supported) {
				// Stored keys are int, and the ushort cast widens to the same value, so a property
				// saved as 300 is found again as 300.
				if (lk_StoredProperties.TryGetValue((ushort) lk_Property, out ls_StoredProperty))
					ak_FileInfo.Set(lk_Property, ls_StoredProperty);
			}
		}

		///<summary>Saves custom properties or data streams to the specified file.</summary>
		public void Save(IFileInfo ak_FileInfo, string as_DestPhysPath, IEnumerable<e_FileProperty> ak_Properties)
		{
			var lk_Supported = ak_Properties.Where(prop => (ushort) prop >= (ushort) SupportedMin);
			if (!lk_Supported.Any())
				return;

			string streamName = fileSystem.GetFullPath(ak_FileInfo) + ":properties";
			Dictionary<int, string> lk_StoredProperties;
			var lk_Serializer = new XmlSerializer(typeof(StoredProperties));

			// OpenOrCreate with ReadWrite lets one handle both read the existing content and
			// overwrite it.
			using (var lk_Stream = fileSystem.Open(streamName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite)) {
				// An empty stream means nothing was saved yet, so deserializing is skipped;
				// deserializing empty XML would throw.
				if (lk_Stream.Length != 0) {
					lk_StoredProperties = ((StoredProperties) lk_Serializer.Deserialize(lk_Stream)).Properties.ToDictionary(prop => prop.PropertyKey, prop => prop.Value);
				}
				else {
					lk_StoredProperties = new Dictionary<int, string>(lk_Supported.Count());
				}

				// This is a merge: stored entries for properties the file info lacks, or that were
				// not requested, stay as they were.
				foreach (var lk_Property in lk_Supported) {
					if (ak_FileInfo.Has(lk_Property))
						lk_StoredProperties[(ushort) lk_Property] = ak_FileInfo.Get<string>(lk_Property);
				}
				var lk_PropertiesToStore = new StoredProperties {
					Properties = lk_StoredProperties.Select(prop => new StoredProperties.Property { PropertyKey = prop.Key, Value = prop.Value }).ToArray(),
				};

				// Rewinding puts the new XML at the start of the stream.
				lk_Stream.Position = 0;
				lk_Serializer.Serialize(lk_Stream, lk_PropertiesToStore);
				// Truncating at the end of the new XML drops leftover bytes. For example, a
				// 500-byte old document followed by a 300-byte new one would otherwise leave 200
				// stale bytes and break later deserialization.
				lk_Stream.SetLength(lk_Stream.Position);
			}
		}

		[XmlRoot]
		public class StoredProperties
		{
			/// <summary>
			/// Serialized as a list of Property elements; a null array deserializes back as
			/// whatever XmlSerializer produces for a missing list.
			/// </summary>
			[XmlArray, XmlArrayItem]
#pragma warning disable 649
			public Property[] Properties;
#pragma warning restore 649

			[XmlRoot]
			public class Property
			{
				/// <summary>
				/// The key is written as an attribute and the value as the element's text, so each
				/// entry is one element.
				/// </summary>
				[XmlAttribute]
#pragma warning disable 649
				public int PropertyKey;
#pragma warning restore 649
				[XmlText]
#pragma warning disable 649
				public string Value;
#pragma warning restore 649
			}
		}
	}
}
