/*
 * Reads control data through a read-only XPath navigator and writes it under a given node of an
 * editable XmlDocument.
 */
using System.Xml;
using System.Xml.XPath;
using VeracodeAttributes;

namespace RaltaRix.Design
{
	/// <summary>
	/// Implemented by a design component's control to read and write its own
	/// data to and from the design document.
	/// </summary>
	public interface IShellControlPersistence
	{
		void ReadData( XPathNavigator navigator);
		void WriteData( XmlDocument document, XmlNode controlNode );
	}
}
