/*
 * Contract for converting XML to JSON and back. The JSON-to-XML overloads can also take a root
 * name and a text encoding.
 */
using System.Text;
namespace Torrovio.Shared
{
    public interface IConversionService
    {
        string ConvertXmlToJson(string xml);

        string ConvertJsonToXml(string json);
        string ConvertJsonToXml(string json, Encoding encoding);
        string ConvertJsonToXml(string json, string root);
        string ConvertJsonToXml(string json, string root, Encoding encoding);
    }
}
