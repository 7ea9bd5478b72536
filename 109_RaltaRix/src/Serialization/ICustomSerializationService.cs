/*
 * Designer-side service that hands out nodes in one writable design document and later reads
 * fragments back by an integer id. AddWritableNode creates a node, and GetWritableNodeId maps a
 * node to its id. GetReadableNavigator returns a navigator for an id.
 */
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Xml;
using System.Xml.XPath;

namespace RaltaRix.Serialization
{
	/// <summary>
	/// This interface is implemented on Designers and
	/// provides method for managing the serialization of
	/// subordinate design components to the root document.
	/// </summary>
	public interface ICustomSerializationService
	{
		/// <summary>
		/// Gets a navigatable document which contains a fragment
		/// containing the XML which was created by a node that
		/// was added by this service.
		/// </summary>
		/// <param name="designId"></param>
		/// <returns></returns>
		XPathNavigator GetReadableNavigator( int designId );

		/// <summary>
		/// Returns an XmlDocument containing the whole design,
		/// which can be used to insert serialized custom components
		/// </summary>
		XmlDocument WritableDesignDocument
		{ get; }

		/// <summary>
		/// Will be true after AddWritableNode is called
		/// </summary>
		bool WritableDataPresent
		{ get; }
		/// <summary>
		/// Read-only node handle exposed next to AddWritableNode.
		/// </summary>
		XmlNode LastWritableNode
		{ get; }

		/// <summary>
		/// Creates a new node in the design document
		/// </summary>
		XmlNode AddWritableNode();

		/// <summary>
		/// Maps a node to the integer id that GetReadableNavigator takes.
		/// </summary>
		int GetWritableNodeId( XmlNode node );
	}
}
