/*
 * Contract for building an XmlDocument step by step: creating elements, appending them to parent
 * nodes and attaching attributes to nodes.
 */
using System.Xml;

namespace Shared.Core.Contracts;

public interface IXmlWriter
{
    XmlDocument Document { get; }

    void AppendElement(XmlElement childElement, XmlNode parentNode);

    void AttachAttribute(string attributeName, string attributeValue, XmlNode node);

    XmlElement CreateAndAppendElement(
        string elementName, string xmlText = null, XmlNode appendTo = null
    );

    XmlElement CreateElement(string elementName);
}
