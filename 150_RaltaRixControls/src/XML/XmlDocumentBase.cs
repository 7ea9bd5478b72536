using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace RaltaRix.Controls.XML
{
    /// <summary>
    /// Defines the mode of the xml document.
    /// </summary>
    public enum XmlDocumentMode
    {
        /// <summary>
        /// The document is not associated with an xsd schema and not control is available.
        /// </summary>
        FreeForm,
        
        /// <summary>
        /// The document is associated with a schema and the schema is visualized through windows controls.
        /// </summary>
        StronglyTyped
    }
    
    /// <summary>
    /// The XmlLoadMode defines the mode at which the xmldocument will be loaded in.
    /// </summary>
    public enum XmlLoadMode
    {
        /// <summary>
        /// The XmlDocument is being loaded with in the filepathname string.
        /// </summary>
        File,
        
        /// <summary>
        /// The XmlDocument is being loaded within the stream object.
        /// </summary>
        Stream,
        
        /// <summary>
        /// The XmlDocument is being loaded within the Xml property and/or documentcontext.
        /// </summary>
        Xml
    }
}
