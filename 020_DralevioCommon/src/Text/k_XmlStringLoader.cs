/*
 * Loads strings from an XML strings file into a caller-supplied dictionary, either looking up an
 * id's text in given cultures (TryLoad) or finding the id whose meta Name equals a given name
 * (TryResolveName). Both set mk_Context, run LoadStringTable, and clear the context in a finally
 * block. LoadStringTable reads the main file, then each file named by a Src attribute on Locale or
 * Meta elements, then, if the root enabled AutoProbing, the BaseName.meta file beside it. Fields
 * carry state between elements: the root sets probing and base name, and each Locale sets the lcid
 * used for the String elements after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Dralevio.Common.Text
{
	/// <summary>
	/// A loader for the strings stored in the XML string file.
	/// <para>
	/// Example:
	/// <code>
	/// &lt;Strings Version="1.0" DefaultLcid="1033"&gt;
	///   &lt;Locale Lcid="1033" /&gt;
	///   &lt;String Id="1" Type="LongText"&gt;Add&lt;/String&gt;
	///   &lt;String Id="2" Type="ShortText"&gt;Add ...&lt;/String&gt;
	///   &lt;String Id="3" Type="LongText"&gt;Cancel&lt;/String&gt;
	///   &lt;String Id="4" Type="ShortText"&gt;Close&lt;/String&gt;
	///   &lt;String Id="5" Type="LongText"&gt;Copy&lt;/String&gt;
	///   &lt;String Id="6" Type="ShortText"&gt;Copy ...&lt;/String&gt;
	///   &lt;String Id="7" Type="LongText"&gt;Delete&lt;/String&gt;
	///   &lt;String Id="8" Type="ShortText"&gt;Delete ...&lt;/String&gt;
	///   &lt;String Id="9" Type="LongText"&gt;Edit&lt;/String&gt;
	///   &lt;String Id="10" Type="ShortText"&gt;Edit ...&lt;/String&gt;
	///   &lt;String Id="11" Type="LongText"&gt;Enter&lt;/String&gt;
	///   &lt;String Id="12" Type="ShortText"&gt;Execute Querry&lt;/String&gt;
	///   &lt;String Id="13" Type="LongText"&gt;Filter&lt;/String&gt;
	///   &lt;String Id="14" Type="ShortText"&gt;Filter ...&lt;/String&gt;
	///   &lt;String Id="15" Type="LongText"&gt;Login&lt;/String&gt;
	///   &lt;String Id="16" Type="ShortText"&gt;Login&lt;/String&gt;
	///   &lt;String Id="17" Type="LongText"&gt;New&lt;/String&gt;
	///   &lt;String Id="18" Type="ShortText"&gt;New &lt;/String&gt;
	///   &lt;String Id="19" Type="ShortText"&gt;New&lt;/String&gt;
	///   &lt;String Id="20" Type="LongText"&gt;New actor&lt;/String&gt;
	/// &lt;/Strings&gt;
	/// </code>
	/// </para>
	/// </summary>
	public class k_XmlStringLoader : IStringLoader
	{
		private readonly string fullFileName;
		/// <summary>
		/// Set only when a root element carries AutoProbing, so it keeps its last value across
		/// later loads.
		/// </summary>
		private bool mb_Autoprobing;
		private string ms_Basename;
		/// <summary>
		/// Lcid of the most recent Locale element; it stays 0 until a Locale is read.
		/// </summary>
		private int mi_Lcid;
		/// <summary>
		/// Non-null only while TryLoad or TryResolveName runs.
		/// </summary>
		private OperationalContext mk_Context;

		/// <summary>
		/// Initializes an instance of <see cref="k_XmlStringLoader"/>
		/// </summary>
		/// <param name="pathToXmlFile">the full path to the xml string file</param>
		public k_XmlStringLoader(string pathToXmlFile)
		{
			var fileInfo = new FileInfo(pathToXmlFile);
			if (!fileInfo.Exists)
			{
				throw new FileNotFoundException("k_XmlStringLoader: File not found \"" + fileInfo.FullName + "\"");
			}

			fullFileName = fileInfo.FullName;
		}

		private void ReadStringTable(XmlTextReader ak_Reader)
		{
			while (ak_Reader.MoveToNextAttribute())
			{
				switch (ak_Reader.Name)
				{
					case "AutoProbing":
						mb_Autoprobing = XmlConvert.ToBoolean(ak_Reader.Value);
						break;

					case "BaseName":
						ms_Basename = ak_Reader.Value;
						break;

					case "DefaultLcid":
						break;

					case "Version":
						break;
				}
			}
		}

		/// <summary>
		/// Lcid defaults to 0xFFFF when absent; parsing as ushort makes values above 65535 throw.
		/// An empty source means no extra file.
		/// </summary>
		private static (string Source, int Lcid) ReadLocales(XmlTextReader ak_Reader)
		{
			string source = string.Empty;
			ushort lcid = 0xFFFF;

			while (ak_Reader.MoveToNextAttribute())
			{
				switch (ak_Reader.Name)
				{
					case "Lcid":
						lcid = XmlConvert.ToUInt16(ak_Reader.Value);
						break;

					case "Src":
						source = ak_Reader.Value;
						break;
				}
			}

			return (source, lcid);
		}

		/// <summary>
		/// Id 0 means a missing Id attribute, and such strings are skipped; others are stored under
		/// the current mi_Lcid and offered to the context.
		/// </summary>
		private void ReadString(XmlTextReader ak_Reader)
		{
			var id = 0;

			while (ak_Reader.MoveToNextAttribute())
			{
				switch (ak_Reader.Name)
				{
					case "Id":
						id = XmlConvert.ToInt32(ak_Reader.Value);
						break;

					case "Type":
						break;
				}
			}

			ak_Reader.MoveToContent();
			string text = ak_Reader.ReadString();

			if (id != 0)
			{
				mk_Context.Dictionary.Add(id, mi_Lcid, text);
				mk_Context.TrySetText(id, text, mi_Lcid);
			}
		}

		private string ReadMeta(XmlTextReader ak_Reader)
		{
			string  metaSource = string.Empty;

			while (ak_Reader.MoveToNextAttribute())
			{
				if (ak_Reader.Name == "Src")
				{
					metaSource = ak_Reader.Value;
				}
			}

			return metaSource;
		}

		private void ReadMetaInfo(XmlTextReader ak_Reader)
		{
			var id = 0;
			ushort lcid = 0xFFFF;

			while (ak_Reader.MoveToNextAttribute())
			{
				switch (ak_Reader.Name)
				{
					case "StringId":
						id = XmlConvert.ToInt32(ak_Reader.Value);
						break;

					case "Lcid":
						lcid = XmlConvert.ToUInt16(ak_Reader.Value);
						break;
				}
			}

			// Returns to the element so ReadSubtree covers all of MetaInfo; disposing the
			// subreader leaves the outer reader at its end, so the children are not seen again by
			// LoadStringFile's loop.
			ak_Reader.MoveToElement();

			// Handle the MetaInfo section
			using (XmlReader subreader = ak_Reader.ReadSubtree())
			{
				// Returning inside the using still disposes the subreader, so a MetaInfo without
				// StringId is skipped whole.
				if (id == 0)
				{
					return;
				}

				var info = new k_StringInfo((e_StringMetaFlags) 0);

				while (subreader.Read())
				{
					if (subreader.NodeType == XmlNodeType.Element)
					{
						switch (subreader.Name)
						{
							case "Name":
								info.TryAddMetaProperty("Name", subreader.ReadString());
								break;
							case "Description":
								info.TryAddMetaProperty("Description", subreader.ReadString());
								break;
							case "Width":
								info.TryAddMetaProperty("Width", XmlConvert.ToInt32(subreader.ReadString()));
								break;
							case "Expandable":
								info.IsExpandable = XmlConvert.ToBoolean(subreader.ReadString());
								break;
						}
					}
				}

				mk_Context.Dictionary.AddInfo(id, lcid, info);

				// The first MetaInfo whose Name equals the searched name sets StringId, which
				// makes NameResolvingRequired false, so later matches are ignored. E.g. searching
				// OkButton and meeting Name OkButton on StringId 42 makes TryResolveName return
				// true.
				if (mk_Context.NameResolvingRequired && info.TryGetMetaProperty("Name", out var oName))
				{
					if ((string)oName == mk_Context.Text)
					{
						mk_Context.StringId = id;
					}
				}
			}
		}

		/// <summary>
		/// Returns the Src values met in this file; only those of the main file are followed, so
		/// sources listed inside a meta file are not loaded.
		/// </summary>
		private IEnumerable<string> LoadStringFile(string as_File)
		{
			var metaSources = new List<string>();

			using (var reader = new XmlTextReader(as_File) { XmlResolver = null })
			{
				string metaSource = string.Empty;

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "Strings":
								ReadStringTable(reader);
								break;
							case "Locale":
								(metaSource, mi_Lcid) = ReadLocales(reader);
								if (metaSource.Length > 0)
								{
									metaSources.Add(metaSource);
								}

								break;
							case "String":
								ReadString(reader);
								break;
							case "Meta":
								metaSource = ReadMeta(reader);
								if (metaSource.Length > 0)
								{
									metaSources.Add(metaSource);
								}
								break;
							case "MetaInfo":
								ReadMetaInfo(reader);
								break;
						}
					}
				}
			}

			return metaSources;
		}

		private void LoadStringTable(string as_File)
		{
			// Src values and the probed base name resolve relative to the main file's folder.
			string stringsFolder = Path.GetDirectoryName(as_File);

			foreach (string metaSource in LoadStringFile(as_File))
			{
				var metaFileName = Path.Combine(stringsFolder, metaSource);
				LoadStringFile(metaFileName);
			}

			// Errors loading the probed file, such as a missing file, are traced and swallowed,
			// while errors in listed sources reach the caller.
			if (mb_Autoprobing)
			{
				try
				{
					string meta = Path.Combine(stringsFolder, ms_Basename + ".meta");
					LoadStringFile(meta);
				}
				catch (Exception ak_E)
				{
					Trace.TraceError(ak_E.ToString());
				}
			}
		}

		#region IStringLoader Members

		/// <summary>
		/// True when a String with ai_Id was read under one of ak_Lcids; every string in the files
		/// is added to the dictionary either way.
		/// </summary>
		public bool TryLoad(int ai_Id, int[] ak_Lcids, IStringDictionary ak_StringDictionary)
		{
			try
			{
				mk_Context = new OperationalContext(ai_Id, ak_Lcids, ak_StringDictionary);
				LoadStringTable(fullFileName);
				return mk_Context.Text != null;
			}
			finally
			{
				mk_Context = null;
			}
		}

		public bool TryResolveName(string as_Name, IStringDictionary ak_StringDictionary)
		{
			try
			{
				mk_Context = new OperationalContext(as_Name, ak_StringDictionary);
				LoadStringTable(fullFileName);
				return mk_Context.StringId != 0;
			}
			finally
			{
				mk_Context = null;
			}
		}

		#endregion IStringLoader Members

		private class OperationalContext
		{
			internal int StringId;
			internal string Text;

			internal int[] Lcids { get; }
			internal IStringDictionary Dictionary { get; }

			internal OperationalContext(int stringId, int[] lcids, IStringDictionary dictionary)
			{
				StringId = stringId;
				Lcids = lcids;
				Dictionary = dictionary;
			}

			/// <summary>
			/// Holds the searched name in Text with null Lcids, so TrySetText never changes it.
			/// </summary>
			internal OperationalContext(string text, IStringDictionary dictionary)
			{
				Text = text;
				Dictionary = dictionary;
			}

			public bool NameResolvingRequired => StringId == 0 && Text != null;

			internal void TrySetText(int stringId, string text, int lcid)
			{
				if (Text == null && stringId == StringId && Lcids != null && Array.IndexOf(Lcids, lcid) != -1)
				{
					Text = text;
				}
			}
		}
	}
}
