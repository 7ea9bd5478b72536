/*
 * Declares serializing a design component to a string or an XmlDocument, and an XmlDocument to a
 * string.
 */
using System.Xml;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface ILegacyContentSerializer
{
    string Serialize(IDesignComponent designComponent);
    XmlDocument SerializeToXmlDocument(IDesignComponent designComponent);
    string Serialize(XmlDocument document);
}
