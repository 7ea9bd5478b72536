/*
 * XML and stream input and output by path. The plain reads and writes have Ex variants that take a
 * handleErrors flag and return a bool. It also reads HTTP and file streams, writes files, and
 * checks whether a path holds valid XML.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace RaltaRix;

public interface IPersistenceService
{
    void ReadXmlDocument(string path, out XPathDocument doc);

    bool ReadXmlDocumentEx(bool handleErrors, string path, out XmlDocument doc);

    void WriteXmlDocument(string path, XmlDocument doc);

    bool WriteXmlDocumentEx(bool handleErrors, string path, XmlDocument doc);

    void ReadHttpStream(string path, out Stream stream);

    void ReadFile(string path, out Stream stream);

    void WriteFile(string path, Stream stream);

    bool IsValidXml(string path);
}
