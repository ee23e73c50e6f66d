/*
 * Declares a helper for building an XmlDocument, with CreateAndAppendElement combining element
 * creation, optional text and placement under a parent.
 */
using System.Xml;

namespace PmsAdapters.Contracts;

internal interface IXmlWriter
{
    XmlDocument Document { get; }
    void AppendElement(XmlElement childElement, XmlNode parentNode);
    void AttachAttribute(string attributeName, string attributeValue, XmlNode node);
    XmlElement CreateAndAppendElement(string elementName, string xmlText = null, XmlNode appendTo = null);
    XmlElement CreateElement(string elementName);
}
