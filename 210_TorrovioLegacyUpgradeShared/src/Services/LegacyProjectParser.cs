/*
 * Reads a legacy project file as XML and extracts item include paths, the message resource path,
 * assembly references or the text of a named element; it can also read a project file as JSON.
 * Every XML query loads and parses the file again through GetProjectFileXmlNode, so nothing is
 * cached between calls. Elements are matched by local name only, so the project's XML namespace
 * does not affect matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services;

[Service(typeof(ILegacyProjectParser), ServiceType.Singleton)]
public class LegacyProjectParser : ILegacyProjectParser
{
    private const string COMPILE_NODE = "Compile";
    private const string CONTENT_NODE = "Content";
    private const string REFERENCE_NODE = "Reference";
    private const string EMBEDDED_RESOURCE_NODE = "EmbeddedResource";
    private const string INCLUDE_ATTRIBUTE = "Include";

    private readonly IPersistenceService mPersistenceService;
    private readonly IFileService mFileService;

    public LegacyProjectParser(IPersistenceService persistenceService, IFileService fileService)
    {
        mPersistenceService = persistenceService;
        mFileService = fileService;
    }

    /// <summary>
    /// Returns a deferred query: the file is parsed when this method is called, but the Descendants
    /// walk runs again each time the result is enumerated. Compile and Content items without an
    /// Include attribute are skipped.
    /// </summary>
    public IEnumerable<string> GetProjectItemPaths(string projectFile)
    {
        var root = GetProjectFileXmlNode(projectFile);

        var nodes =
            from n in root.Descendants()
            where ((n.Name.LocalName == COMPILE_NODE && n.Attribute(INCLUDE_ATTRIBUTE) != null)
                   || (n.Name.LocalName == CONTENT_NODE && n.Attribute(INCLUDE_ATTRIBUTE) != null))
            select n.Attribute(INCLUDE_ATTRIBUTE).Value;

        return nodes;
    }

    public string GetMessagesResourcePath(string projectFile)
    {
        var root = GetProjectFileXmlNode(projectFile);
        var nodes =
            (from n in root.Descendants()
             where n.Name.LocalName == EMBEDDED_RESOURCE_NODE
                   && n.Attribute(INCLUDE_ATTRIBUTE) != null
                   && n.Attribute(INCLUDE_ATTRIBUTE).Value.Contains("MessageManifest.resx")
             select n.Attribute(INCLUDE_ATTRIBUTE).Value).ToList();

        // The Contains test is case-sensitive. With several matches the first in document order
        // wins; with none the result is an empty string, not null.
        return nodes.Any() ? nodes[0] : string.Empty;
    }

    public IEnumerable<string> GetAssemblyReferences(string projectFile)
    {
        var root = GetProjectFileXmlNode(projectFile);

        var nodes =
            from n in root.Descendants()
            where (n.Name.LocalName == REFERENCE_NODE
                   && n.Attribute(INCLUDE_ATTRIBUTE) != null)
            select n.Attribute(INCLUDE_ATTRIBUTE).Value;

        return nodes;
    }

    public XElement GetProjectFileXmlNode(string projectFile)
    {
        if (string.IsNullOrEmpty(projectFile))
        {
            throw new ArgumentNullException(nameof(projectFile));
        }

        // Loaded through the persistence service, whereas GetProjectFileJsonNode reads through the
        // file service.
        var content = mPersistenceService.Load(projectFile);
        return new XDocument().Parse(content).Root;
    }
    public JObject GetProjectFileJsonNode(string projectFile)
    {
        if (string.IsNullOrEmpty(projectFile))
        {
            throw new ArgumentNullException(nameof(projectFile));
        }
        return JObject.Parse(mFileService.ReadAllText(projectFile));
    }

    public string GetNodeValue(string projectFile, string nodeName)
    {
        // Only nodeName is checked here; projectFile is validated inside GetProjectFileXmlNode.
        if (string.IsNullOrEmpty(nodeName))
        {
            throw new ArgumentNullException(nameof(nodeName));
        }

        var root = GetProjectFileXmlNode(projectFile);
        var nodes =
            root.Descendants()
                .FirstOrDefault(n => n.Name.LocalName == nodeName);

        // Value is the concatenated text of the first matching element and all its descendants, or
        // null when no element has that name.
        return nodes?.Value;
    }
}
