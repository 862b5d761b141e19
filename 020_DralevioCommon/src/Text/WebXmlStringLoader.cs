/*
 * Reads an XML .stringtable file of string elements holding translation elements, and copies every
 * translation into a caller-supplied string dictionary. TryLoad builds a context for the requested
 * id and cultures, and LoadStringFile streams the whole file. Each string element flushes the
 * translations collected for the previous one through AddTranslations, and each parsed translation
 * is offered to the context as the answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Dralevio.Common.Text
{
	/// <summary>
	/// Loads StringTable from XML format .stringtable-files.
	/// TranslationServerTool uses these .stringtable files.
	/// </summary>
	public class WebXmlStringLoader : IStringLoader
	{
		private readonly string fullFileName;
		protected object syncRoot = new object();

		/// <summary>
		/// Initializes an instance of <see cref="WebXmlStringLoader"/>
		/// </summary>
		/// <param name="pathToXmlFile">The full path to XML file with string table content</param>
		public WebXmlStringLoader(string pathToXmlFile)
		{
			FileInfo fileInfo = new FileInfo(pathToXmlFile);
			if (!fileInfo.Exists)
			{
				throw new FileNotFoundException("WebXmlStringLoader: File not found \"" + fileInfo.FullName + "\"");
			}

			fullFileName = fileInfo.FullName;
		}

		/// <summary>
		/// Returns the idx attribute as the string id, or -1 when the element has no idx.
		/// </summary>
		private static int ReadStringId(XmlTextReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				if (reader.Name == "idx")
				{
					return XmlConvert.ToInt32(reader.Value);
				}
			}
			return -1;
		}

		/// <summary>
		/// When absent, lcid and width default to -1 and ishtml defaults to false; width becomes a
		/// Width meta property only when given, and ishtml marks the text as encoded.
		/// </summary>
		private static Translation ReadTranslation(XmlTextReader reader)
		{
			int lcid = -1;
			int width = -1;
			bool ishtml = false;

			while (reader.MoveToNextAttribute())
			{
				switch (reader.Name)
				{
					case "lcid":
						lcid = XmlConvert.ToInt32(reader.Value);
						break;
					case "width":
						width = XmlConvert.ToInt32(reader.Value);
						break;
					case "ishtml":
						ishtml = XmlConvert.ToBoolean(reader.Value);
						break;
				}
			}

			// The attribute loop leaves the reader on an attribute; this returns it to the element
			// so ReadString yields the element's text.
			reader.MoveToContent();
			string text = reader.ReadString();
			k_StringInfo info = new k_StringInfo(k_StringInfo.Default.MetaFlags | e_StringMetaFlags.ExpandableUndefined);
			if (width != -1)
			{
				info.TryAddMetaProperty("Width", width);
			}
			if (ishtml)
			{
				info.IsEncoded = true;
			}
			return new Translation { Info = info, Lcid = lcid, Text = text };
		}

		private void LoadStringFile(OperationalContext context)
		{
			using (XmlTextReader reader = new XmlTextReader(fullFileName) { XmlResolver = null })
			{
				// stringId starts at 0, so the first string element has nothing to flush; the list
				// is reused and cleared after each flush.
				int stringId = 0;
				List<Translation> translations = new List<Translation>(10);

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "stringtable":
								break;
							case "group":
								break;
							case "string":
								{
									if (stringId != 0)
									{
										AddTranslations(context, stringId, translations);
									}
									translations.Clear();

									stringId = ReadStringId(reader);
									break;
								}
							case "translation":
								{
									Translation translation = ReadTranslation(reader);
									translations.Add(translation);

									// The first translation in file order whose lcid is among the
									// requested ones wins, whatever the order of that list.
									context.TrySetText(stringId, translation.Text, translation.Lcid);
									break;
								}
						}
					}
				}

				// Flushes the last string, which no following string element triggers.
				AddTranslations(context, stringId, translations);
			}
		}

		/// <summary>
		/// Stores each translation with its info, then a null text for each requested culture the
		/// string lacks, except 0xFFFF. E.g. requested {1033, 1031} with only 1033 present stores
		/// 1031 as null; Except removes duplicates, so a repeated culture is added once.
		/// </summary>
		private static void AddTranslations(OperationalContext context, int stringId, List<Translation> translations)
		{
			if (stringId == 0)
			{
				return;
			}

			List<int> alreadyTranslatedCultures = new List<int>(translations.Count);
			foreach (Translation translation in translations)
			{
				context.Dictionary.Add(stringId, translation.Lcid, translation.Text);
				context.Dictionary.AddInfo(stringId, translation.Lcid, translation.Info);

				alreadyTranslatedCultures.Add(translation.Lcid);
			}

			foreach (int lcid in (context.Lcids ?? Enumerable.Empty<int>()).Except(alreadyTranslatedCultures))
			{
				if (lcid != 0xFFFF)
				{
					context.Dictionary.Add(stringId, lcid, null);
				}
			}
		}

		#region IStringLoader Members

		/// <summary>
		/// Rereads the whole file on each call and fills the dictionary with all strings, not only
		/// stringId; true only if a requested culture had a translation for stringId.
		/// </summary>
		public bool TryLoad(int stringId, int[] tryLcids, IStringDictionary stringDictionary)
		{
			lock (syncRoot)
			{
				OperationalContext context = new OperationalContext(stringId, tryLcids, stringDictionary);
				LoadStringFile(context);
				return context.Text != null;
			}
		}

		public bool TryResolveName(string name, IStringDictionary stringDictionary)
		{
			return false;
		}

		#endregion IStringLoader Members

		private class Translation
		{
			public int Lcid { get; set; }
			public string Text { get; set; }
			public k_StringInfo Info { get; set; }
		}

		/// <summary>
		/// Text stays null until TrySetText finds a match and is not replaced afterwards.
		/// </summary>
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
