/*
 * Declares an XPath-based helper contract for reading and writing XML, plus the LogCategories enum
 * that the file logger contract uses for its category parameters. Read methods take an
 * XPathNavigator positioned on a node. The overloads that accept an XmlNamespaceManager let
 * expressions carry prefixes, and GetXPath builds such a prefixed query, with DefaultPrefix
 * covering documents that declare no prefix. Writing goes through AddAttribute on an XmlNode.
 * LoadKeyValues returns nothing, so its results reach the caller only through the dictionary the
 * caller passes in.
 */
using System.Xml;
using System.Xml.XPath;

namespace Torrovio.Diagnostics.Common.Startup.Services;

/// <summary>
/// Provides methods to deserialize and serialize an object, or an entire object graph, to and from XML using XPath expressions.
/// </summary>
public interface ISerializationService
{
    /// <summary>
    /// Defines the default namespace prefix when working with XML documents that do not include a prefix.
    /// </summary>
    string DefaultPrefix { get; }

    /// <summary>
    /// Reads all attributes on the current node and returns them as key/value string pairs.
    /// </summary>
    Dictionary<string, string>? GetAttributes(XPathNavigator? navigator);

    /// <summary>
    /// Selects a single node that matches the XPath expression and returns an <see cref="XPathNavigator"/> for the matched node.
    /// </summary>
    XPathNavigator? SelectSingleNavigator(XPathNavigator? navigator, string? xpath);

    /// <summary>
    /// Selects a single node, using the <see cref="XmlNamespaceManager "/>, that matches the XPath expression 
    /// and returns an <see cref="XPathNavigator"/> for the matched node.
    /// </summary>
    XPathNavigator? SelectSingleNavigator(XPathNavigator? navigator, XmlNamespaceManager? manager, string? xpath);

    /// <summary>
    /// Selects a set of nodes that match the XPath expression and each <see cref="XPathNavigator"/> matched node.
    /// </summary>
    XPathNavigator[] SelectNavigators(XPathNavigator? navigator, string? xpath);

    /// <summary>
    /// Selects a set of nodes, using the <see cref="XmlNamespaceManager "/>, that match the XPath expression 
    /// and each matched node returned as an XPathNavigator.
    /// </summary>
    XPathNavigator[] SelectNavigators(XPathNavigator? navigator, XmlNamespaceManager? manager, string? xpath);

    /// <summary>
    /// Reads either a single attribute found by name on the current node.
    /// </summary>
    /// <param name="navigator">The current node navigator.</param>
    /// <param name="attributeName">The attribute name.</param>
    /// <param name="defaultValue">An optional default value if an attribute does not exist.</param>
    string? GetAttributeValue(XPathNavigator? navigator, string? attributeName, string? defaultValue = null);

    /// <summary>
    /// Determines if a specified attribute exists on the current node.
    /// </summary>
    /// <param name="navigator">The current node navigator.</param>
    /// <param name="attributeName">The attribute name to get a boolean value for.</param>
    /// <returns>Returns TRUE if an attribute with the specifed attribute name exists.</returns>
    bool HasAttribute(XPathNavigator? navigator, string? attributeName);

    /// <summary>
    /// Determines if a specified child node exists on the current node.
    /// </summary>
    /// <param name="navigator">The current node navigator.</param>
    /// <param name="nodeName">The attribute name to get a boolean value for.</param>
    /// <returns>Returns TRUE if an child node with the specifed node name exists.</returns>
    bool HasChildNode(XPathNavigator navigator, string? nodeName);

    /// <summary>
    /// Returns the child node count on the current node.
    /// </summary>
    /// <param name="navigator">The current node navigator.</param>
    /// <returns>Returns the number of child node(s) found on the current node.</returns>
    int GetChildNodesCount(XPathNavigator navigator);

    /// <summary>
    /// Adds a child attribute (name/value) on the current node.
    /// </summary>
    /// <param name="node">The current node.</param>
    /// <param name="attributeName">The child node attribute name.</param>
    /// <param name="attributeValue">The child node attribute value.</param>
    void AddAttribute(XmlNode node, string? attributeName, string? attributeValue);

    /// <summary>
    /// Creates and returns an XPath query for the specified default namespace prefix and XML namespace.
    /// </summary>
    /// <param name="xpath">The XPath string query.</param>
    /// <param name="xmlns">The XML document namespace.</param>
    string? GetXPath(string? xpath, string? xmlns);

    /// <summary>
    /// Creates and returns an XPath query for the specified default namespace prefix and XML namespace.
    /// </summary>
    /// <param name="xpath">The XPath string query.</param>
    /// <param name="xmlns">The XML document namespace.</param>
    /// <param name="prefix">The XML document prefix.</param>
    string? GetXPath(string? xpath, string? xmlns, out string? prefix);

    /// <summary>
    /// Loads a <see cref="System.Collections.Generic.Dictionary{TKey,TValue}"/> key/value pair from the specified key/value XPath expressions.
    /// </summary>
    /// <param name="navigator">The current node navigator.</param>
    /// <param name="strKey">The XPath expression for the key.</param>
    /// <param name="strValue">The XPath expression for the value.</param>
    /// <param name="dictionary">The key/value dictionary.</param>
    void LoadKeyValues(XPathNavigator? navigator, string strKey, string strValue, Dictionary<string, string>? dictionary);
}

/// <summary>
/// Provides categories for logging.
/// </summary>
public enum LogCategories
{
    /// <summary>
    /// Default category that maps to the main application log file.
    /// </summary>
    Default = 0,

    /// <summary>
    /// Members after Default take implicit consecutive values, so Diagnostics is 1, IPC is 2 and so
    /// on; inserting or reordering a member renumbers every member after it, which changes any
    /// category stored or compared as a number.
    /// </summary>
    Diagnostics,

    // IPC
    IPC,

    // Process Service
    ProcessService,

    // Process Monitor
    ProcessMonitor,

    // Process Performance
    ProcessPerformance,

    // Utilities
    DumpWizard,
    /// <summary>
    /// UtilityType has members for DumpWizard, AssemblyAnalyzer and ImageAnalyzer but none for
    /// EnvironmentService or IntegrationService. The two enums are separate types whose numbers do
    /// not line up: DumpWizard is 6 here and 0 in UtilityType, so a numeric cast between them gives
    /// the wrong member.
    /// </summary>
    EnvironmentService,
    AssemblyAnalyzer,
    ImageAnalyzer,
    IntegrationService,

    // Further categories the services log under
    None,
    /// <summary>
    /// None is 11, not 0, so a default or zero-initialised LogCategories is Default rather than
    /// None; General follows as 12.
    /// </summary>
    General,
    Common,
    Settings,
    Validation,
    DataCollection,
    /// <summary>
    /// Process (17), Monitor (18) and Performance (19) are members separate from ProcessService,
    /// ProcessMonitor and ProcessPerformance (3 to 5).
    /// </summary>
    Process,
    Monitor,
    Performance,
    Environment,
    /// <summary>
    /// Environment (20) and ENVIRONMENT (21) are distinct members because C# names are case
    /// sensitive; a case-insensitive comparison of names cannot tell them apart.
    /// </summary>
    ENVIRONMENT,
    CacheReport,
    ApplicationDataAction,
    ApplicationProcessAction,
    /// <summary>
    /// ApplicationServiceAction is the last member, 25; members appended after it leave every
    /// existing number unchanged.
    /// </summary>
    ApplicationServiceAction
}
