/*
 * Reads component metadata out of design-document XML. Each public method gets the text in one of
 * two ways: from the persistence service by file name, or from the project content service by
 * component identity. It then passes the text to GetComponentInfo, which streams only far enough
 * to confirm the root element and its first child, and copies that child's inner XML into a
 * detached node. Callers pick one named child element from that node and read its Value attribute,
 * or the Id attribute of each dependency. Missing content and unexpected structure give empty
 * lists, null or false, while argument checks throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RaltaRix.Design;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Registered as a singleton for IComponentInfoReader. Every method works only from its
    /// arguments and the three injected services, and nothing is cached between calls.
    /// </summary>
    [Service(typeof(IComponentInfoReader), ServiceType.Singleton, SupportedContainers.RuntimeOrDesigNorOther)]
    public class ComponentInfoReader : IComponentInfoReader
    {
        private readonly ILogger mLogger;
        private readonly IPersistenceService mPersistenceService;
        private readonly IProjectContentService mProjectContentService;
        
        /// <summary>
        /// These names are matched case-sensitively. The expected shape is a RaltaRixDesignDocument
        /// root whose first child is ComponentInfo. ComponentInfo holds Dependencies,
        /// AssemblyReferences, StartAtRuntime, Type, Assembly and External children, with scalar
        /// values stored in a Value attribute.
        /// </summary>
        private const string RALTARIX_DESIGN_DOCUMENT = "RaltaRixDesignDocument";
        private const string COMPONENT_INFO_NODE = "ComponentInfo";
        private const string DEPENDENCIES_NODE = "Dependencies";
        private const string ASSEMBLY_REFERENCES_NODE = "AssemblyReferences";
        private const string VALUE_ATTRIB = "Value";
        private const string START_AT_RUNTIME_NODE = "StartAtRuntime";
        private const string TYPE_NODE = "Type";
        private const string ASSEMBLY_NODE = "Assembly";
        private const string EXTERNAL_NODE = "External";

        public ComponentInfoReader(ILogger logger,IPersistenceService persistenceService, IProjectContentService projectContentService)
        {
            mLogger = logger;
            mPersistenceService = persistenceService;
            mProjectContentService = projectContentService;
        }

        /// <summary>
        /// Works on text that is already loaded. Text that is only whitespace is rejected with
        /// ArgumentNullException, even though it is not null. A document without the expected root
        /// and ComponentInfo gives an empty sequence.
        /// </summary>
        public IEnumerable<ComponentIdentity> GetContentDependencies(string fileContent)
        {
            if (string.IsNullOrWhiteSpace(fileContent))
            {
                throw new ArgumentNullException("fileContent");
            }

            // No file label is passed here, so a structural error logged by GetComponentInfo
            // carries no file name.
            var componentInfo = GetComponentInfo(fileContent, null);
            if (componentInfo == null)
            {
                return Enumerable.Empty<ComponentIdentity>();
            }
            var dependencies = componentInfo.SelectSingleNode(DEPENDENCIES_NODE);
            var depChildNodes = dependencies != null ? dependencies.ChildNodes : null;
            var ids = new List<ComponentIdentity>();
            if (depChildNodes != null)
            {
                // Every child of Dependencies is read, whatever its element name. Children with a
                // missing or empty Id are skipped, and duplicates are kept. For example, children
                // with Id "a", no Id, and Id "a" again give two identities "a".
                foreach (XmlElement depComponent in depChildNodes)
                {
                    string id = depComponent.GetAttribute("Id");
                    if (!string.IsNullOrEmpty(id))
                    {
                        ids.Add(new ComponentIdentity(id));
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Only null or empty loaded content returns an empty list here. Content made only of
        /// whitespace is passed on and rejected by GetContentDependencies' own argument check.
        /// </summary>
        public IEnumerable<ComponentIdentity> GetDependencies(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string content = mPersistenceService.Load(fileName);
            if (string.IsNullOrEmpty(content))
            {
                return new List<ComponentIdentity>();
            }
            return GetContentDependencies(content);
        }

        public IEnumerable<AssemblyName> GetAssemblyReferences(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // The list is created before loading so that every early exit returns the same empty,
            // non-null list.
            var assemblyReferences = new List<AssemblyName>();
            string content = mPersistenceService.Load(fileName);
            if (string.IsNullOrEmpty(content))
            {
                return assemblyReferences;
            }
            var componentInfo = GetComponentInfo(content, fileName);
            if (componentInfo == null)
            {
                return assemblyReferences;
            }
            var assemblyReferencesNode = componentInfo.SelectSingleNode(ASSEMBLY_REFERENCES_NODE);
            if (assemblyReferencesNode == null)
            {
                return assemblyReferences;
            }
            // Each child's Value attribute is parsed as an assembly display name, such as "Foo,
            // Culture=neutral", which gives an AssemblyName named Foo.
            foreach (XmlElement assemblyReference in assemblyReferencesNode.ChildNodes)
            {
                string value = assemblyReference.Attributes[VALUE_ATTRIB].Value;
                // The try sits around each entry, so one malformed name is logged and skipped
                // while the remaining references are still returned.
                try
                {
                    var assemblyName = new AssemblyName(value);
                    assemblyReferences.Add(assemblyName);
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, ex, $"Error ready assembly reference name.  Value: '{value}' File: '{fileName}'");
                }
            }
            return assemblyReferences;
        }
        
        /// <summary>
        /// Follows the Try pattern. It returns true only when the StartAtRuntime element exists and
        /// its Value parses as a bool. A missing element is logged at debug level, and a value that
        /// does not parse is logged as an error.
        /// </summary>
        public bool TryGetStartAtRuntime(string fileName, out bool startAtRuntime)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // The out value is set before any early return, so callers see false on every failure
            // path.
            startAtRuntime = false;
            var content = mPersistenceService.Load(fileName);
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            var componentInfo = GetComponentInfo(content, fileName);
            if (componentInfo == null)
            {
                return false;
            }
            var startAtRuntimeNode = componentInfo.SelectSingleNode(START_AT_RUNTIME_NODE);
            var el = startAtRuntimeNode as XmlElement;
            if (el == null)
            {
                mLogger.LogDebug<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, $"No {START_AT_RUNTIME_NODE} value found in {fileName}.");
                return false;
            }
            var value = el.GetAttribute(VALUE_ATTRIB);
            // bool.TryParse accepts "True" or "false" in any case, with surrounding whitespace. A
            // value such as "yes" fails and leaves startAtRuntime false.
            if (!bool.TryParse(value, out startAtRuntime))
            {
                mLogger.LogError<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, $"Unable to parse {START_AT_RUNTIME_NODE} value: '{value}' in '{fileName}'.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the file is empty, when the document structure is wrong, or when there
        /// is no Type element. A Type element without a Value attribute gives an empty string,
        /// because GetAttribute returns that for a missing attribute.
        /// </summary>
        public string GetTypeName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string content = mPersistenceService.Load(fileName);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            return GetStringPropertyFromContent(content, TYPE_NODE, fileName);
        }

        /// <summary>
        /// Same lookup as the file-name overload, but the content comes from the project content
        /// service, keyed by the identity's string form. That same string labels the warning when
        /// the element is missing.
        /// </summary>
        public string GetTypeName(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            string content = mProjectContentService.GetContentById(designCompId.ToString());
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            return GetStringPropertyFromContent(content, TYPE_NODE, designCompId.ToString());
        }

        /// <summary>
        /// Same path as GetTypeName, reading the Assembly element instead.
        /// </summary>
        public string GetAssemblyName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string content = mPersistenceService.Load(fileName);
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            return GetStringPropertyFromContent(content, ASSEMBLY_NODE, fileName);
        }

        /// <summary>
        /// Identity-based variant. Content is fetched by the identity string, which also labels any
        /// warning.
        /// </summary>
        public string GetAssemblyName(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException("designCompId");
            }

            string content = mProjectContentService.GetContentById(designCompId.ToString());
            if (string.IsNullOrEmpty(content))
            {
                return null;
            }
            return GetStringPropertyFromContent(content, ASSEMBLY_NODE, designCompId.ToString());
        }

        /// <summary>
        /// Empty or missing content is not checked here, because GetIsExternalFromContent already
        /// treats it as not external.
        /// </summary>
        public bool GetIsExternal(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            string content = mPersistenceService.Load(fileName);
            return GetIsExternalFromContent(content);
        }

        public bool GetIsExternal(ComponentIdentity designComponentId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designComponentId))
            {
                throw new ArgumentNullException("designComponentId");
            }

            string content = mProjectContentService.GetContentById(designComponentId.ToString());
            return GetIsExternalFromContent(content);
        }

        /// <summary>
        /// Parses only the start of the document. The reader stops once the ComponentInfo subtree
        /// has been read, so later siblings are never parsed. Malformed XML raises XmlException
        /// from the reader, and it is not caught here. fileInfo is used only in log messages, and a
        /// null value simply adds nothing to the message.
        /// </summary>
        private XmlNode GetComponentInfo(string contents, string fileInfo)
        {
            using (var sr = new StringReader(contents))
            {
                var xmlReaderSettings = new XmlReaderSettings();
                // Whitespace between the root and ComponentInfo must not come back as a node.
                // Otherwise the single Read before the ComponentInfo check would land on
                // whitespace and the document would be reported as invalid.
                xmlReaderSettings.IgnoreWhitespace = true;
                // With character checking off, the reader does not reject characters outside the
                // XML character range.
                xmlReaderSettings.CheckCharacters = false;
                using (var reader = XmlReader.Create(sr, xmlReaderSettings))
                {
                    // Only an XML declaration is skipped. Any other node before the root element,
                    // such as a comment, makes the root check below fail.
                    if (reader.Read() && reader.NodeType == XmlNodeType.XmlDeclaration)
                    {
                        reader.Read();
                    }

                    if (reader.NodeType != XmlNodeType.Element || reader.Name != RALTARIX_DESIGN_DOCUMENT)
                    {
                        mLogger.LogError<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, "Invalid file - RaltaRixDesignDocument node not found: " + fileInfo);
                        return null;
                    }

                    // One Read moves to the very next node, so ComponentInfo must be the first
                    // child of the root.
                    if (!reader.Read() || reader.NodeType != XmlNodeType.Element || reader.Name != COMPONENT_INFO_NODE)
                    {
                        mLogger.LogError<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, "Invalid file - ComponentInfo node not found: " + fileInfo);
                        return null;
                    }

                    // The node comes from a throwaway XmlDocument and is never attached to it.
                    // Setting InnerXml parses the copied subtree, so SelectSingleNode with a bare
                    // name matches direct children of ComponentInfo.
                    var doc = new XmlDocument();
                    var componentInfo = doc.CreateNode(XmlNodeType.Element, reader.Name, string.Empty);
                    componentInfo.InnerXml = reader.ReadInnerXml();
                    return componentInfo;
                }
            }
        }

        /// <summary>
        /// Gives false for empty content, a missing ComponentInfo, a missing External element, or a
        /// value that does not parse. Only a parsed "true" gives true.
        /// </summary>
        private bool GetIsExternalFromContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }

            var componentInfo = GetComponentInfo(content, null);
            // The null-conditional lets a failed structure check fall through to the same false
            // result as a missing element.
            var el = componentInfo?.SelectSingleNode(EXTERNAL_NODE) as XmlElement;
            if (el == null)
            {
                return false;
            }
            var externalValue = el.GetAttribute(VALUE_ATTRIB);
            bool external;
            if (!bool.TryParse(externalValue, out external))
            {
                mLogger.LogError<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, $"Unable to parse {EXTERNAL_NODE} value: '{externalValue}'");
                return false;
            }
            return external;
        }

        /// <summary>
        /// designCompInfo is used only to label the missing-element warning. Structural errors are
        /// logged without it, because GetComponentInfo receives null.
        /// </summary>
        private string GetStringPropertyFromContent(string content, string propertyName, string designCompInfo)
        {
            var componentInfo = GetComponentInfo(content, null);
            if (componentInfo == null)
            {
                return null;
            }
            var el = componentInfo.SelectSingleNode(propertyName) as XmlElement;
            if (el == null)
            {
                mLogger.LogWarning<ComponentInfoReader>(RuntimeLoggerConsts.RUNTIME, $"No {propertyName} value found in {designCompInfo}.");
                return null;
            }
            return el.GetAttribute(VALUE_ATTRIB);
        }
    }
}
