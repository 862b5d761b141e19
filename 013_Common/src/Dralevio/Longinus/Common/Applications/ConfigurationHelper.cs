/*
 * Applies a diff XML document to a settings XML document. Each element under the diff's root names
 * its targets with an xpath attribute, and then either removes them, sets or appends a text value,
 * or replaces or appends child content. The path-based Merge loads both files, runs the
 * document-based Merge and writes the result back over the settings file. FormatXPath adds the
 * target root's prefix to each xpath step. When a path matches nothing,
 * GetNodeFromXpathUsingOwnerDocument builds the missing chain so the edit still applies.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Dralevio.Longinus.Common.Applications
{
    /// <summary>
    /// Набор вспомогательных методов для работы с файлами настроек
    /// </summary>
    public static class ConfigurationHelper
    {
        static readonly char[] specials = { '[', ']', '{', '}', '(', ')' };

        /// <summary>
        /// Объединить два файла с настройками
        /// </summary>
        /// <param name="outputDocPath">Изменяемый файл с настройками</param>
        /// <param name="diffDocPath">Файл с изменениями</param>
        public static void Merge(string outputDocPath, string diffDocPath)
        {
            var outputDoc = new XmlDocument();
            outputDoc.Load(outputDocPath);
            var diffDoc = new XmlDocument();
            diffDoc.Load(diffDocPath);
            // All edits happen in memory before the writer opens the file, so an exception from
            // the diff leaves the settings file on disk unchanged.
            Merge(outputDoc, diffDoc);
            var settings = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "  "
            };
            using (var writer = XmlWriter.Create(outputDocPath, settings))
            {
                outputDoc.Save(writer);
            }
        }

        /// <summary>
        /// Объединить два файла с настройками
        /// </summary>
        /// <param name="outputDoc">Изменяемый файл с настройками</param>
        /// <param name="diffDoc">Файл с изменениями</param>
        public static void Merge(XmlDocument outputDoc, XmlDocument diffDoc)
        {
            var root = outputDoc.DocumentElement;
            XmlNode currentNode;
            string nodeName;
            var outputDocPrefix = root.Prefix;
            string xpath;
            var defNsMgr = new XmlNamespaceManager(outputDoc.NameTable);
            XmlNodeList outputNodes;
            var outputDocNamespaceUri = root.NamespaceURI;
            XmlAttribute currentAttr;

            // XPath has no default namespace, so an unprefixed root in a namespace is bound to the
            // made-up prefix "__def": with root xmlns="urn:x", "/configuration/appSettings"
            // becomes "/__def:configuration/__def:appSettings".
            if (outputDocPrefix.Length == 0 && outputDocNamespaceUri.Length != 0)
            {
                defNsMgr.AddNamespace(outputDocPrefix = "__def", outputDocNamespaceUri);
            }
            else if (outputDocPrefix.Length != 0)
            {
                defNsMgr.AddNamespace(outputDocPrefix, outputDocNamespaceUri);
            }
            // Only element children of the diff root are processed; text, whitespace and comments
            // are skipped.
            foreach (XmlNode diffNode in diffDoc.DocumentElement.ChildNodes)
            {
                nodeName = diffNode.Name;
                if (diffNode.NodeType != XmlNodeType.Element || nodeName == "#comment")
                    continue;
                try
                {
                    // A missing xpath attribute makes the indexer return null, and the resulting
                    // NullReferenceException is reported as InvalidDataException.
                    xpath = FormatXPath(diffNode.Attributes["xpath"].Value, outputDocPrefix);
                }
                catch (NullReferenceException)
                {
                    throw new InvalidDataException("Missing xpath parameter for element!");
                }
                outputNodes = outputDoc.SelectNodes(xpath, defNsMgr);
                if (nodeName == "remove")
                {
                    // The matches are copied to a list first because removing nodes while
                    // enumerating the live XmlNodeList would skip entries; zero matches removes
                    // nothing.
                    foreach (XmlNode outputNode in outputNodes.Cast<XmlNode>().ToList())
                        outputNode.ParentNode.RemoveChild(outputNode);
                    continue;
                }
                // Only the first match is edited; an empty result creates the target from the
                // xpath, and any element name other than remove or appendTextNode acts as a plain
                // replace.
                if (outputNodes.Count == 0)
                    currentNode = GetNodeFromXpathUsingOwnerDocument(outputDoc, xpath, outputDocPrefix, outputDocNamespaceUri);
                else if (nodeName == "appendTextNode")
                    currentNode = outputNodes[0];
                else
                    currentNode = outputNodes[0];

                // A value attribute takes precedence over child content: with existing text "a"
                // and value "b", appendTextNode yields "ab" and any other name yields "b".
                currentAttr = diffNode.Attributes["value"];
                if (currentAttr != null)
                {
                    var targetNode = FormatToTextNode(currentNode);
                    // An element with no direct text child, such as <a/> or one just created,
                    // cannot take a value and fails here.
                    if (targetNode == null)
                        throw new InvalidDataException("Argument " + currentAttr.Value + " output node " + xpath + " does not have a text node");
                    if (nodeName != "appendTextNode")
                        targetNode.Value = currentAttr.Value;
                    else
                        targetNode.Value += currentAttr.Value;
                }
                else if (diffNode.ChildNodes.Count != 0)
                {
                    // Replacing clears every existing child first, while appendTextNode keeps them
                    // and adds after; ImportNode deep-copies because the diff's nodes belong to
                    // another document.
                    if (nodeName != "appendTextNode")
                    {
                        foreach (XmlNode cNode in currentNode.ChildNodes.Cast<XmlNode>().ToList())
                            currentNode.RemoveChild(cNode);
                    }
                    foreach (XmlNode cNode in diffNode.ChildNodes)
                        currentNode.AppendChild(outputDoc.ImportNode(cNode, true));
                }
            }
        }
        /// <summary>
        /// Creates an empty node of the same type, name and namespace and appends it to the node's
        /// parent, returning the new node; a node without a parent is returned as is, and xpath is
        /// not read.
        /// </summary>
        static XmlNode ReloadNode(XmlNode node, string xpath)
        {
            var newNode = node.OwnerDocument.CreateNode(node.NodeType, node.Name, node.NamespaceURI);
            var parentNode = node.ParentNode;
            if (parentNode == null)
                return node;

            return parentNode.AppendChild(newNode);
        }
        static string FormatXPath(string xpath, string outputDocPrefix)
        {
            if (outputDocPrefix.Length == 0)
                return xpath;

            outputDocPrefix += ":";
            var xPath = new StringBuilder(xpath.Length * 3 / 2);
            var beginIndex = 0;
            int index;
            for (; (index = xpath.IndexOfAny(new char[] { '/', '[' }, beginIndex)) != -1; beginIndex = index + 1)
            {
                if (index != beginIndex && xpath[beginIndex] != '@')
                {
                    xPath.Append(outputDocPrefix);
                }

                xPath.Append(xpath, beginIndex, index - beginIndex + 1);
            }

            // Handles the text after the last delimiter, such as the final step "b" in "/a/b".
            if (beginIndex != xpath.Length)
            {
                if (xpath[beginIndex] != '@')
                {
                    xPath.Append(outputDocPrefix);
                }

                xPath.Append(xpath, beginIndex, xpath.Length - beginIndex);
            }

            return xPath.ToString();
        }

        /// <summary>
        /// Attributes and text nodes are edited directly; for an element the first direct text
        /// child is used, and null is returned when it has none.
        /// </summary>
        static XmlNode FormatToTextNode(XmlNode outputNode)
        {
            if (outputNode.NodeType == XmlNodeType.Attribute || outputNode.NodeType == XmlNodeType.Text)
                return outputNode;
            return outputNode
                .ChildNodes
                .Cast<XmlNode>()
                .FirstOrDefault(n => n.NodeType == XmlNodeType.Text);
        }

        /// <summary>
        /// Appends to an attribute or text node, or to an element's first direct text child; other
        /// node types, or elements without text, are left unchanged.
        /// </summary>
        static void AppendTextNode(XmlNode outputNode, string value)
        {
            if (outputNode.NodeType == XmlNodeType.Attribute || outputNode.NodeType == XmlNodeType.Text)
            {
                outputNode.Value += value;
                return;
            }
            if (outputNode.NodeType == XmlNodeType.Element)
            {
                var textNode = outputNode
                    .ChildNodes
                    .Cast<XmlNode>()
                    .FirstOrDefault(n => n.NodeType == XmlNodeType.Text);
                if (textNode != null)
                    textNode.Value += value;
            }
        }
        /// <summary>
        /// Walks the steps from the document node, reusing the first child element with the same
        /// local name or creating one in the root's namespace; an '@' step adds an attribute to the
        /// current node and returns it, ignoring any later steps.
        /// </summary>
        static XmlNode GetNodeFromXpathUsingOwnerDocument(XmlDocument outputDoc, string xpath, string outputDocPrefix, string outputDocNamespaceURI)
        {
            var nodeNames = xpath
                .Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            XmlNode parentNode = outputDoc;

            foreach (var nodeName in nodeNames)
            {
                if (nodeName[0] == '@')
                {
                    var buff = parentNode.Attributes.Append(outputDoc.CreateAttribute(nodeName.Substring(1)));
                    parentNode = buff;
                    return buff;
                }
                // Element steps are expected to carry "prefix:" as added by FormatXPath, so prefix
                // length plus one characters are cut.
                var prefixlessName = outputDocPrefix.Length != 0 ? nodeName.Substring(outputDocPrefix.Length + 1) : nodeName;
                var targetNode = parentNode
                    .ChildNodes
                    .Cast<XmlNode>()
                    .FirstOrDefault(n => n.NodeType == XmlNodeType.Element
                        && n.LocalName == prefixlessName);
                if (targetNode == null)
                    targetNode = parentNode.AppendChild(outputDoc.CreateElement(
                       parentNode.GetPrefixOfNamespace(outputDocNamespaceURI),
                       prefixlessName,
                       outputDocNamespaceURI));
                parentNode = targetNode;
            }

            return parentNode;
        }
    }
}
