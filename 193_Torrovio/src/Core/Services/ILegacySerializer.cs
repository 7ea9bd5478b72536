using System.Xml.XPath;

namespace Torrovio.Core.Services
{
    public interface ILegacySerializer
    {
        object ReadObject(XPathNavigator navigator, bool isContent);
        void ReadList(XPathNavigator navigator, object listObject);
    }
}
