/*
 * Builds an in-memory XmlDocument that starts with an XML declaration and offers helpers to create
 * elements, attach them and add attributes. Every node is created by the same document, because
 * XmlDocument only allows a node to join the tree of the document that created it. The finished
 * tree is read back through Document.
 */
using PmsAdapters.Contracts;

namespace PmsAdapters
{
    internal sealed class XmlWriter : IXmlWriter
    {
        private System.Xml.XmlDocument _document;

        public System.Xml.XmlDocument Document => _document;

        /// <summary>
        /// The declaration only records the encoding name; the actual bytes depend on how Document
        /// is later saved.
        /// </summary>
        public XmlWriter(string version = "1.0", string encoding = "UTF-16", string? standalone = null)
        {
            _document = new System.Xml.XmlDocument();

            // Create XML declaration
            System.Xml.XmlDeclaration xmldecl = _document.CreateXmlDeclaration(version, encoding, standalone);

            // Add the node to the document.
            _document.AppendChild(xmldecl);
        }

        public System.Xml.XmlElement CreateElement(string elementName)
        {
            return _document.CreateElement(elementName);
        }

        public void AppendElement(System.Xml.XmlElement childElement, System.Xml.XmlNode parentNode)
        {
            parentNode.AppendChild(childElement);
        }

        /// <summary>
        /// Text is added as a text node, so markup characters are escaped on output. With no parent
        /// given, the element stays detached for the caller to place.
        /// </summary>
        public System.Xml.XmlElement CreateAndAppendElement(string elementName, string? xmlText = null, System.Xml.XmlNode? appendTo = null)
        {
            var element = _document.CreateElement(elementName);
            if (xmlText != null)
            {
                element.AppendChild(_document.CreateTextNode(xmlText));
            }
            if (appendTo != null)
            {
                appendTo.AppendChild(element);
            }
            return element;
        }

        public void AttachAttribute(string attributeName, string attributeValue, System.Xml.XmlNode node)
        {
            var attribute = _document.CreateAttribute(attributeName);
            attribute.Value = attributeValue;

            // Append replaces any existing attribute that has the same name on the node.
            node.Attributes.Append(attribute);
        }
    }
}
