using System.IO;
using System.Text;
using System.Xml;

namespace RaltaRix.Services
{
    /// <summary>
    /// An XML writer that closes every element without content with a short end tag (&lt;a /&gt;), also those
    /// a document asks to close in full (&lt;a&gt;&lt;/a&gt;).
    /// </summary>
    public class ShortEndTagXmlTextWriter : XmlTextWriter
    {
        public ShortEndTagXmlTextWriter(string fileName) : base(fileName, Encoding.UTF8)
        {
        }

        public ShortEndTagXmlTextWriter(TextWriter writer) : base(writer)
        {
        }

        public override void WriteFullEndElement()
        {
            WriteEndElement();
        }
    }
}
