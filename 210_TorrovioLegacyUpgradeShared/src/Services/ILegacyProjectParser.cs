/*
 * Reads a legacy project file given by its path: item paths, messages resource path, assembly
 * references, the raw XML or JSON root, and single named node values.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface ILegacyProjectParser
    {
        IEnumerable<string> GetProjectItemPaths(string projectFile);
        string GetMessagesResourcePath(string projectFile);
        IEnumerable<string> GetAssemblyReferences(string projectFile);
        XElement GetProjectFileXmlNode(string projectFile);
        JObject GetProjectFileJsonNode(string projectFile);
        string GetNodeValue(string projectFile, string nodeName);
    }
}
