using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Dralevio.Common.Text.Writer
{
	[DataContract]
	public class StringInfo
	{
		public StringInfo(int stringId, string desc, IEnumerable<StringTranslationInfo> translations)
		{
			Id = stringId;
			Description = desc;
			Translations = translations.ToArray();
		}

		[DataMember(Name = "id", EmitDefaultValue = false)]
		public int Id { get; private set; }

		[DataMember(Name = "description", EmitDefaultValue = false)]
		public string Description { get; private set; }

		[DataMember(Name = "translations", EmitDefaultValue = false)]
		public IEnumerable<StringTranslationInfo> Translations { get; private set; }
	}

	[DataContract]
	public class StringTranslationInfo
	{
		public StringTranslationInfo(int stringId, int lcid, string culture, string text, bool isHtml, int? width)
		{
			Id = stringId;
			Lcid = lcid;
			Culture = culture;
			Text = text;
			IsHtml = isHtml;
			Width = width;
		}

		[DataMember(Name = "id", EmitDefaultValue = false)]
		public int Id { get; private set; }

		[DataMember(Name = "culture", EmitDefaultValue = false)]
		public string Culture { get; private set; }

		[DataMember(Name = "lcid", EmitDefaultValue = false)]
		public int Lcid { get; private set; }

		[DataMember(Name = "text", EmitDefaultValue = false)]
		public string Text { get; private set; }

		[DataMember(Name = "ishtml", EmitDefaultValue = false)]
		public bool IsHtml { get; private set; }

		[DataMember(Name = "width", EmitDefaultValue = false)]
		public int? Width { get; private set; }
	}

	[Serializable]
	public class XmlStringTableWriter : IStringTableWriter
	{
		private string fullFileName;

		public XmlStringTableWriter(string fullFileName)
		{
			if (fullFileName == null)
				throw new ArgumentNullException("fullFileName");

			if (!File.Exists(fullFileName))
				throw new IOException("File not found. File: " + fullFileName);

			this.fullFileName = fullFileName;
		}

		private XmlDocument Open()
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(fullFileName);

			return document;
		}

		private static XmlNode GetStringNode(XmlDocument doc, int prevId)
		{
			return doc.DocumentElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture,
				".//string[@idx={0}]", prevId));
		}

		private static XmlAttribute AddAttribute(XmlDocument doc, XmlNode node, string attrName, string value)
		{
			XmlAttribute attribute = node.Attributes[attrName];
			if (attribute == null)
			{
				attribute = doc.CreateAttribute(attrName);
			}
			attribute.Value = value;
			node.Attributes.Append(attribute);
			return attribute;
		}

		private StringInfo XmlNodeToStringInfo(XmlNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			if (node.Name != "string")
				throw new ArgumentException("Unexpected node");

			var idxAttribute = node.Attributes["idx"];
			if (idxAttribute == null)
				throw new Exception("Attribute 'idx' not found");

			int stringId = int.Parse(idxAttribute.Value);

			var translations = new List<StringTranslationInfo>(10);

			string description = null;

			foreach(XmlNode subnode in node.ChildNodes)
			{
				if (subnode.Name == "description")
					description = subnode.InnerText;
				else if (subnode.Name == "translation")
				{
					idxAttribute = subnode.Attributes["lcid"];
					if (idxAttribute == null)
						throw new Exception("Attribute 'lcid' not found.");

					var lcid = int.Parse(idxAttribute.Value);

					idxAttribute = subnode.Attributes["lang"];
					if (idxAttribute == null)
						throw new Exception("Attribute 'lang' not found.");

					var culture = idxAttribute.InnerText;

					var text = subnode.InnerText;

					idxAttribute = subnode.Attributes["ishtml"];
					if (idxAttribute == null)
						throw new Exception("Attribute 'ishtml' not found.");

					var isHtml = bool.Parse(idxAttribute.InnerText);

					idxAttribute = subnode.Attributes["width"];
					int? width = idxAttribute?.InnerText == null ? (int?)null : int.Parse(idxAttribute.InnerText);

					var translation = new StringTranslationInfo(stringId, lcid, culture, text, isHtml, width);
					translations.Add(translation);
				}
			}

			return new StringInfo(stringId, description, translations);
		}

		/// <summary>
		/// Removes a translation from a string.
		/// </summary>
		/// <remarks>
		/// The function removes a translation with a specified lcid, otherwise the exception is thrown.
		/// If the translation is the only one, the string will be removed completely.
		/// </remarks>
		/// <param name="stringId">ID of a string, that contains the the translation.</param>
		/// <param name="lcid">Lcid of the translation to remove.</param>
		public void DeleteTranslation(int stringId, int lcid)
		{
			var document = Open();

			XmlNode xTranslation = document.DocumentElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture,
				".//string[@idx={0}]/translation[@lcid={1}]", stringId, lcid));

			if (xTranslation == null)
			{
				throw new ArgumentException(string.Format("Translation with specified Id and Lcid not found. Id = {0}, Lcid = {1}", stringId, lcid));
			}

			XmlNode parent = xTranslation.ParentNode;
			parent.RemoveChild(xTranslation);

			XmlNodeList allTranslations = document.DocumentElement.SelectNodes(string.Format(CultureInfo.InvariantCulture,
				".//string[@idx={0}]/translation", stringId));

			if (allTranslations.Count == 0)
			{
				parent.ParentNode.RemoveChild(parent);
			}

			document.Save(fullFileName);
		}

		/// <summary>
		/// Checks the existence of string with the specified Id in the string table.
		/// </summary>
		/// <param name="stringId">Id of the string to check.</param>
		/// <returns>True, if the string exists.</returns>
		public bool Exists(int stringId)
		{
			var document = Open();

			XmlNodeList xNodeList = document.DocumentElement.SelectNodes(string.Format(CultureInfo.InvariantCulture,
				".//string[@idx={0}]", stringId));

			return (xNodeList.Count > 0);
		}

		/// <summary>
		/// Return the next maximum ID after the specified.
		/// </summary>
		/// <param name="id">Specified ID.</param>
		/// <returns>The next ID of a string, which doesn't exist in the string table.</returns>
		public int GetNextFreeId(int id)
		{
			var document = Open();

			int currentId = id + 1;

			var strings = new List<StringInfo>();
			foreach (XmlNode node in document.DocumentElement.SelectNodes(string.Format(CultureInfo.InvariantCulture, ".//string[@idx > {0}]", id)))
			{
				strings.Add(XmlNodeToStringInfo(node));
			}

			foreach (var str in strings.OrderBy(str => str.Id))
			{
				if (currentId < str.Id)
					break;

				currentId = str.Id + 1;
			}

			return currentId;
		}

		/// <summary>
		/// Get the maximum ID in the string table.
		/// </summary>
		/// <returns>The maximum ID in the string table.</returns>
		public int GetMaxId()
		{
			var document = Open();

			var attributes = new List<XmlAttribute>(document.DocumentElement.SelectNodes(".//string/@idx").Cast<XmlAttribute>());
			if (attributes.Count == 0)
				return 1;

			return attributes.Select(attr => int.Parse(attr.Value)).Max();
		}

		/// <summary>
		/// Gets a <see cref="StringInfo"/> with the specified ID and lcid
		/// </summary>
		/// <param name="stringId">An ID of the string to fetch</param>
		/// <param name="lcid">A lcid value to query, 0x3F for <see cref="CultureInfo.InvariantCulture"/>, -1 - to list all
		/// translations for every culture found</param>
		/// <returns>The fetched <see cref="StringInfo"/> object</returns>
		/// <exception cref="System.ArgumentException">There is no specified string ID in the string table.</exception>
		public StringInfo GetString(int stringId, int lcid)
		{
			var document = Open();

			var node = document.DocumentElement.SelectSingleNode(string.Format(CultureInfo.InvariantCulture,
				".//string[@idx={0}]", stringId)) ?? throw new ArgumentException(string.Format(
				"Translation with specified Id. Id = {0}.", stringId, lcid));

			var info = XmlNodeToStringInfo(node);
			if (lcid == -1)
				return info;

			return new StringInfo(stringId, info.Description, info.Translations.Where(tr => tr.Lcid == lcid));
		}

		public int GetStringCount(int maxStringId)
		{
			var document = Open();

			int count = 0;
			foreach (XmlNode node in document.DocumentElement.SelectNodes(".//string"))
			{
				var info = XmlNodeToStringInfo(node);
				if (info.Id > maxStringId)
					continue;

				count++;
			}

			return count;
		}

		/// <summary>
		/// Gets the string table entries that are not yet translated.
		/// </summary>
		/// <param name="lcid">Localization ID to search for empty translations</param>
		/// <param name="fallbackLcid">fallback Localization ID to search for empty translations</param>
		/// <param name="skip">Amount of items to skip</param>
		/// <param name="take">Amount of items to take</param>
		/// <param name="count">Total amount of items</param>
		/// <returns>Collection of items</returns>
		public IEnumerable<StringTranslationInfo> GetNotTranslatedStringTablePaged(int lcid, int fallbackLcid, int skip, int take, out int count)
		{
			var document = Open();

			var resultList = new List<StringTranslationInfo>();

			foreach (XmlNode node in document.DocumentElement.SelectNodes(".//string"))
			{
				StringInfo stringInfo = XmlNodeToStringInfo(node);

				if (stringInfo.Translations.Any(tr => tr.Lcid == lcid))
					continue; // it is translated. Skip it.

				// Try to translate with "neutral" culture:
				// 131072: a translation for the same text with same neutral culture name: from "ru-RU" to "ru"
				// 196608: the first translation with same neutral culture name: from "ru-RU" to "ru-UA"
				// 262144: the source language strings: "en-US"
				// 327680: the first translation with the same neutral culture: from "en-US" to "en-UK"
				// 393216: the first translation with the same neutral culture: from "en-US" to "en-US"
				// 458752: the first translation found (not translatable)

				int bestPriority = int.MaxValue;
				StringTranslationInfo bestTranslation = null;
				foreach (StringTranslationInfo translation in stringInfo.Translations)
				{
					if (translation.Lcid == (lcid & 1023) && bestPriority > 131072)
					{
						bestPriority = 131072;
						bestTranslation = translation;
					}
					else if ((translation.Lcid & 1023) == (lcid & 1023) && bestPriority > 196608)
					{
						bestPriority = 196608;
						bestTranslation = translation;
					}
					else if (translation.Lcid == fallbackLcid && bestPriority > 262144)
					{
						bestPriority = 262144;
						bestTranslation = translation;
					}
					else if (translation.Lcid == (fallbackLcid & 1023) && bestPriority > 327680)
					{
						bestPriority = 327680;
						bestTranslation = translation;
					}
					else if ((translation.Lcid & 1023) == (fallbackLcid & 1023) && bestPriority > 393216)
					{
						bestPriority = 393216;
						bestTranslation = translation;
					}
					else if (bestPriority > 458752)
					{
						bestPriority = 458752;
						bestTranslation = translation;
					}

				}

				if (bestTranslation != null)
					resultList.Add(bestTranslation);

			}

			count = resultList.Count;

			if (skip > count)
				skip = 0;

			if (take > 0)
				return resultList.GetRange(skip, Math.Min(take, count - skip));

			return resultList;
		}

		/// <summary>
		/// Gets the string table entries.
		/// </summary>
		/// <param name="lcid">Localization ID to search for empty translations</param>
		/// <param name="fallbackLcid">fallback Localization ID to search for empty translations</param>
		/// <param name="searchString">search string</param>
		/// <param name="searchInDescription">if <c>true</c> search in description</param>
		/// <param name="skip">Amount of items to skip</param>
		/// <param name="take">Amount of items to take</param>
		/// <param name="count">Total amount of items</param>
		/// <returns>Collection of translations</returns>
		public IEnumerable<StringTranslationInfo> GetStringTablePaged(int lcid, int fallbackLcid, string searchString, bool searchInDescription, int skip, int take, out int count)
		{
			if (searchString != null)
			{
				searchString = EntescapeForLike(searchString.Trim('%')).ToLowerInvariant();
			}

			var document = Open();

			var resultList = new List<StringTranslationInfo>();

			foreach (XmlNode node in document.DocumentElement.SelectNodes(".//string"))
			{
				var stringInfo = XmlNodeToStringInfo(node);

				/**
				 * Try to get punch for the selected lcid
				 */
				// lcid || fallbackLcid
				// 131072: a translation for the same text with same neutral culture name: from "ru-RU" to "ru"
				// 196608: the first translation with same neutral culture name: from "ru-RU" to "ru-UA"
				// 262144: the source language strings: "en-US"
				// 327680: the first translation with the same neutral culture: from "en-US" to "en-UK"
				// 393216: the first translation with the same neutral culture: from "en-US" to "en-US"
				// 458752: the first translation found (not translatable)

				int bestPriority = int.MaxValue;
				StringTranslationInfo bestTranslation = null;
				foreach (StringTranslationInfo translation in stringInfo.Translations)
				{
					if (translation.Lcid == lcid)
					{
						bestTranslation = translation;
						break;
					}
					else if (translation.Lcid == (lcid & 1023) && bestPriority > 131072)
					{
						bestPriority = 131072;
						bestTranslation = translation;
					}
					else if ((translation.Lcid & 1023) == (lcid & 1023) && bestPriority > 196608)
					{
						bestPriority = 196608;
						bestTranslation = translation;
					}
					else if (translation.Lcid == fallbackLcid && bestPriority > 262144)
					{
						bestPriority = 262144;
						bestTranslation = translation;
					}
					else if (translation.Lcid == (fallbackLcid & 1023) && bestPriority > 327680)
					{
						bestPriority = 327680;
						bestTranslation = translation;
					}
					else if ((translation.Lcid & 1023) == (fallbackLcid & 1023) && bestPriority > 393216)
					{
						bestPriority = 393216;
						bestTranslation = translation;
					}
					else if (bestPriority > 458752)
					{
						bestPriority = 458752;
						bestTranslation = translation;
					}
				}
				if (searchString != null
					&& bestTranslation != null
					&& !bestTranslation.Text.ToLowerInvariant().Contains(searchString))
				{
					if (!searchInDescription
						|| stringInfo.Description == null
						|| !stringInfo.Description.ToLowerInvariant().Contains(searchString))
					{
						bestTranslation = null;
					}
				}
				if (bestTranslation != null)
					resultList.Add(bestTranslation);
			}

			count = resultList.Count;

			if (skip > count)
				skip = 0;

			if (take > 0)
				return resultList.GetRange(skip, Math.Min(take, count - skip));

			return resultList;
		}

		/// <summary>
		/// Creates a new string in the string table.
		/// </summary>
		/// <remarks>
		/// The function tries to insert the string with specified parameters into the string table.
		/// If the string with the same Id is found, the exception is thrown.
		/// </remarks>
		/// <param name="info">String info to create.</param>
		public void CreateString(StringInfo info)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			if (info.Id <= 0)
				throw new Exception("Invalid value of Id");

			var document = Open();

			// check duplication of Id
			XmlNode sibling = GetStringNode(document, info.Id);
			if (sibling != null)
			{
				throw new ArgumentException("Cannot create a string. A string with the same Id found");
			}

			// find any other nodes near the new string
			int prevId = info.Id - 1;
			XmlNode prevNode = null;
			while (prevNode == null && prevId > 0)
			{
				prevNode = GetStringNode(document, prevId--);
			}

			int nextId = info.Id + 1;
			XmlNode nextNode = null;
			while (prevNode == null && nextNode == null && nextId < info.Id + 5000)
			{
				nextNode = GetStringNode(document, nextId++);
			}

			// create XmlNode for the string
			var element = document.CreateElement("string");
			AddAttribute(document, element, "idx", XmlConvert.ToString(info.Id));

			if (!string.IsNullOrEmpty(info.Description))
			{
				var descriptionElement = document.CreateElement("description");
				descriptionElement.InnerText = info.Description;
				element.AppendChild(descriptionElement);
			}

			foreach (StringTranslationInfo translation in info.Translations)
			{
				var translationElement = document.CreateElement("translation");

				// add attributes to the translation element
				AddAttribute(document, translationElement, "lcid", XmlConvert.ToString(translation.Lcid));
				AddAttribute(document, translationElement, "lang", translation.Culture);
				AddAttribute(document, translationElement, "ishtml", XmlConvert.ToString(translation.IsHtml));
				if (translation.Width.HasValue)
				{
					AddAttribute(document, translationElement, "width", XmlConvert.ToString(translation.Width.Value));
				}

				translationElement.InnerText = translation.Text;

				element.AppendChild(translationElement);
			}

			if (prevNode != null)
			{
				prevNode.ParentNode.InsertAfter(element, prevNode);
			}
			else if (nextNode != null)
			{
				nextNode.ParentNode.InsertBefore(element, nextNode);
			}
			else
			{
				document.DocumentElement.AppendChild(element);
			}

			document.Save(fullFileName);
		}

		/// <summary>
		/// Updates a string or add translations into it.
		/// </summary>
		/// <param name="info">String info to update.</param>
		public void UpdateString(StringInfo info)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			if (info.Id <= 0)
				throw new Exception("Invalid value of Id");

			var document = Open();

			XmlNode node = GetStringNode(document, info.Id);
			if (node == null)
			{
				throw new ArgumentException("Cannot update a string. The string not found.");
			}

			XmlNode descriptionNode = null;

			var children = new List<XmlNode>(node.ChildNodes.Cast<XmlNode>());
			var translations = new Dictionary<int, XmlNode>();

			foreach (XmlNode subnode in children)
			{
				if (string.Equals(subnode.Name, "description", StringComparison.OrdinalIgnoreCase))
				{
					descriptionNode = subnode;
				}
				else if (string.Equals(subnode.Name, "translation", StringComparison.OrdinalIgnoreCase))
				{
					XmlAttribute attr = subnode.Attributes["lcid"];
					if (attr != null && info.Translations.Any(tr => tr.Lcid == int.Parse(attr.Value)))
						translations.Add(int.Parse(attr.Value), subnode);
				}
			}

			// update description
			if (!string.IsNullOrEmpty(info.Description))
			{
				if (descriptionNode == null)
				{
					descriptionNode = document.CreateElement("description");
					node.AppendChild(descriptionNode);
				}

				descriptionNode.InnerText = info.Description;
			}
			else if (descriptionNode != null)
			{
				node.RemoveChild(descriptionNode);
				descriptionNode = null;
			}

			foreach (StringTranslationInfo translation in info.Translations)
			{
				XmlNode translationElement;
				if (!translations.TryGetValue(translation.Lcid, out translationElement))
				{
					translationElement = document.CreateElement("translation");
					AddAttribute(document, translationElement, "lcid", XmlConvert.ToString(translation.Lcid));

					if (descriptionNode != null)
					{
						node.InsertAfter(translationElement, descriptionNode);
					}
					else
					{
						node.AppendChild(translationElement);
					}
				}

				// add attributes to the translation element
				AddAttribute(document, translationElement, "lcid", XmlConvert.ToString(translation.Lcid));
				AddAttribute(document, translationElement, "lang", translation.Culture);
				AddAttribute(document, translationElement, "ishtml", XmlConvert.ToString(translation.IsHtml));
				if (translation.Width.HasValue)
				{
					AddAttribute(document, translationElement, "width", XmlConvert.ToString(translation.Width.Value));
				}
				else if (translationElement.Attributes["width"] != null)
				{
					translationElement.Attributes.Remove(translationElement.Attributes["width"]);
				}

				translationElement.InnerText = translation.Text;
			}

			document.Save(fullFileName);
		}

		/// <summary>
		/// Right escape string for Like operator. <see cref="http://msdn.microsoft.com/en-us/library/aa933232%28SQL.80%29.aspx"/>
		/// Syntax for Like operator.
		/// </summary>
		/// <param name="as_Text"></param>
		/// <returns></returns>
		public static string EntescapeForLike(string as_Text)
		{
			as_Text = as_Text.Replace("[[]", "[");
			as_Text = as_Text.Replace("[%]", "%");
			as_Text = as_Text.Replace("[_]", "_");
			return as_Text;
		}
	}
}
