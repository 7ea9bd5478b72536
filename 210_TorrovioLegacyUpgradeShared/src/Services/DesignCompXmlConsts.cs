/*
 * Holds the fixed XML element and attribute names and full type-name strings that the upgrade code
 * compares against or writes when it reads saved designer components, solutions and projects. All
 * members are public static readonly strings, so they cannot be reassigned after type
 * initialization. Because they are readonly fields rather than const, they are not compile-time
 * constants and cannot be switch case labels or attribute arguments. ExtensionResolver's switch
 * therefore repeats several of these values as literals, and a change to such a value here has to
 * be made there too.
 */
using System;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public static class DesignCompXmlConsts
    {
        /// <summary>
        /// Attribute names; XML names are case-sensitive, so each value must match the saved files
        /// letter for letter.
        /// </summary>
        public static readonly string VERSION_ATTRIBUTE = "Version";
        public static readonly string SERIALIZER_ATTRIBUTE = "Serializer";
        public static readonly string CULTURE_ATTRIBUTE = "Culture";
        public static readonly string NAME_ATTRIBUTE = "Name";
        public static readonly string ID_ATTRIBUTE = "Id";
        public static readonly string SCOPE_ATTRIBUTE = "Scope";
        public static readonly string VALUE_ATTRIBUTE = "Value";
        public static readonly string IS_USED_ATTRIBUTE = "IsUsed";
        /// <summary>
        /// Lowercase "type" is a different name from the TYPE_NODE element "Type".
        /// DYNAMIC_MEMBER_TYPE_ATTRIBUTE holds the same "type" string, so the two match the same
        /// attributes.
        /// </summary>
        public static readonly string TYPE_ATTRIBUTE = "type";
        public static readonly string TYPE_ASSEMBLY_ATTRIBUTE = "typeAssembly";
        public static readonly string TYPE_NAME_ATTRIBUTE = "TypeName";
        public static readonly string RETURN_TYPE_ATTRIBUTE = "ReturnType";
        public static readonly string DYNAMIC_MEMBER_TYPE_ATTRIBUTE = "type";
        public static readonly string INSTANCE_ID_ATTRIBUTE = "InstanceId";

        /// <summary>
        /// Element names follow. Some entries in this block, such as PORT_NAME_ATTRIBUTE and
        /// CLONE_CONTEXT_ID, carry no _NODE suffix, so the suffix alone does not tell whether a
        /// name is used as an element or an attribute.
        /// </summary>
        public static readonly string COMPONENT_INFO_NODE = "ComponentInfo";
        public static readonly string TYPE_NODE = "Type";
        public static readonly string ASSEMBLY_REF_NODE = "AssemblyReferences";
        public static readonly string DYNAMIC_ASSEMBLY_REF_NODE = "DynamicAssemblyReferences";
        public static readonly string FILE_REF_NODE = "FileReferences";
        public static readonly string BUILD_REF_NODE = "BuildReferences";
        public static readonly string ASSEMBLY_NODE = "Assembly";
        /// <summary>
        /// LegacySolutionParser takes the first descendant with this local name in each legacy
        /// project file as that project's assembly name.
        /// </summary>
        public static readonly string ASSEMBLY_NAME_NODE = "AssemblyName";
        public static readonly string DEPENDENCIES_NODE = "Dependencies";
        public static readonly string DEPENDENCY_NODE = "Dependency";
        public static readonly string DISPLAY_NAME_NODE = "DisplayName";
        public static readonly string COMPONENT_NODE = "Component";
        public static readonly string CONNECTION_NODE = "ConnectionBlock";
        public static readonly string LINK_NODE = "Link";
        public static readonly string TO_NODE = "To";
        public static readonly string FROM_NODE = "From";
        public static readonly string PORT_NAME_ATTRIBUTE = "PortName";
        public static readonly string COMPONENT_NAME_NODE = "ComponentName";
        public static readonly string INSTANCE_ID_NODE = "InstanceUniqueId";
        public static readonly string CLONE_CONTEXT_ID = "CloneContextId";
        public static readonly string CONNECTABLE_ID_NODE = "ConnectableUniqueId";
        public static readonly string CONNECTABLE_ID_ATTRIBUTE = "ConnectableId";
        public static readonly string MEMBER_COMPONENT_ID_ATTRIBUTE = "MemberComponentId";
        public static readonly string INSTANCE_NAME_NODE = "InstanceName";
        public static readonly string INSTANCE_TYPE_NODE = "InstanceTypeName";
        public static readonly string PROXIED_TYPE_NAME_NODE = "ProxiedTypeName";
        public static readonly string INSTANCE_DESCRIPTOR_NODE = "InstanceDescriptor";
        public static readonly string SENSITIVE = "Sensitive";
        /// <summary>
        /// CONTENT_BLOCK further down holds the same string.
        /// </summary>
        public static readonly string CONTENT = "Content";
        public static readonly string ITEMS = "Items";
        public static readonly string DEPRECATED_NODE = "Deprecated";
        /// <summary>
        /// Short element name. CONNECTABLE_METHOD below is the dotted type name with the same last
        /// segment, and CONNECTABLE_PROPERTIES and CONNECTABLE_EVENT are paired with their _NODE
        /// names the same way.
        /// </summary>
        public static readonly string CONNECTABLE_METHOD_NODE = "ConnectableMethod";
        public static readonly string CONNECTABLE_PROPERTIES_NODE = "ConnectableProperties";
        public static readonly string MEMBER_DETAILS_NODE = "MemberDetails";
        public static readonly string MEMBER_NAME_NODE = "MemberName";
        public static readonly string MEMBER_TYPE_NODE = "MemberType";
        public static readonly string DEFAULT_SET_NODE = "DefaultSet";
        public static readonly string DEFAULT_VALUE_NODE = "DefaultValue";
        public static readonly string PARAMS_DEFAULT_VALUES_NODE = "ParamsDefaultValues";
        public static readonly string PARAM_NAME_NODE = "ParamName";

        /// <summary>
        /// From here the values are mostly dotted full type names. AUTOMATOR, PUBLIC_AUTOMATION,
        /// GLOBAL_CONTAINER, CONFIGURATION_CONTAINER and CITRIX_CONTEXT also appear as literal case
        /// labels in ExtensionResolver, which maps them to file extensions.
        /// </summary>
        public static readonly string AUTOMATOR = "RaltaRix.Automation.Automator";
        public static readonly string ENTRY_POINT = "RaltaRix.Automation.EntryPoint";
        public static readonly string EXIT_POINT = "RaltaRix.Automation.ExitPoint";
        public static readonly string HIDDEN_PROXY = "RaltaRix.Automation.HiddenTypeProxy";
        public static readonly string TYPE_PROXY = "RaltaRix.Design.TypeProxy";
        public static readonly string SCRIPT = "Torrovio.Scripting.Script";
        public static readonly string CONNECTABLE_PROPERTIES = "RaltaRix.Automation.ConnectableProperties";
        public static readonly string CONNECTABLE_METHOD = "RaltaRix.Automation.ConnectableMethod";
        public static readonly string CONNECTABLE_EVENT = "RaltaRix.Automation.ConnectableEvent";
        public static readonly string CONNECTABLE_TYPE_PROXY = "RaltaRix.Automation.ConnectableTypeProxy";
        public static readonly string CONNECTABLE_EVENT_NODE = "ConnectableEvent";
        public static readonly string DYNAMIC_PROPERTY_INFO = "RaltaRix.DynamicMembers.DynamicPropertyInfo";
        public static readonly string PARAMETER_PROTOTYPE = "RaltaRix.Automation.ParameterPrototype";
        public static readonly string MEMBER_PROTOTYPE = "RaltaRix.Automation.MemberPrototype";
        /// <summary>
        /// This value and SUB_GRAPH_BLOCK, SUB_GRAPHS_BLOCK, DOCUMENT_POSITION_BLOCK and
        /// DOCUMENT_SCALE_BLOCK are bare element names, not dotted type names.
        /// </summary>
        public static readonly string CONNECTABLE_METHOD_BLOCK = "ConnectableMethodBlock";
        public static readonly string METHOD_SIGNATURE_BLOCK = "RaltaRix.Automation.MethodSignature";
        public static readonly string CONTENT_BLOCK = "Content";
        public static readonly string COMPARISON_OPERATOR_BLOCK = "RaltaRix.Controls.ComparisonOperators";
        /// <summary>
        /// Same string as TEXT_PROPERTY.
        /// </summary>
        public static readonly string TEXT_ATTRIBUTE = "Text";
        public static readonly string SUB_GRAPH_BLOCK = "SubGraph";
        public static readonly string PART_ID_ATTRIBUTE = "PartID";
        public static readonly string DOCUMENT_POSITION_BLOCK = "DocumentPosition";
        public static readonly string DOCUMENT_SCALE_BLOCK = "DocumentScale";
        public static readonly string SUB_GRAPHS_BLOCK = "SubGraphs";
        public static readonly string GLOBAL_CONTAINER = "RaltaRix.Automation.GlobalContainer";
        public static readonly string CONFIGURATION_CONTAINER = "RaltaRix.Design.ProjectConfiguration";
        public static readonly string EXCEL_RANGE_BLOCK = "RaltaRix.Office.Excel.ExcelRange";

        public static readonly string TABLE_VIEW_BLOCK = "RaltaRix.Controls.Data.TableView";
        public static readonly string CONNECTOR_ID_ELEMENT = "ConnectorId";
        public static readonly string TABLE_PROVIDER = "TableProvider";
        /// <summary>
        /// Ends in "Adapter", so ExtensionResolver gives it the application extension and treats it
        /// as a folder before reaching its switch. UNIVERSAL_WEB_ADAPTER takes the same path.
        /// </summary>
        public static readonly string WINDOW_ADAPTER = "RaltaRix.Adapters.Windows.WindowsAdapter";
        public static readonly string APPLICATION_FRAMEWORK = "RaltaRix.ApplicationFramework";
        public static readonly string ASSEMBLY_TYPE_NAME = "TypeAssemblyName";
        /// <summary>
        /// GRID_VIEW is the standard Windows Forms grid type's full name, and FORMS is the
        /// namespace it belongs to.
        /// </summary>
        public static readonly string GRID_VIEW = "System.Windows.Forms.DataGridView";
        public static readonly string FORMS = "System.Windows.Forms";
        public static readonly string STRING = "System.String";
        public static readonly string DATA_SOURCE_PROPERTY = "DataSource";
        public static readonly string LOCATION_PROPERTY = "Location";
        public static readonly string SIZE_PROPERTY = "Size";
        public static readonly string TAB_INDEX_PROPERTY = "TabIndex";
        public static readonly string TEXT_PROPERTY = "Text";
        public static readonly string SYNC_FUSION_DATAGRID = "Syncfusion.WinForms.DataGrid.SfDataGrid";

        /// <summary>
        /// Full type names that share one namespace prefix and differ only in their last segment.
        /// </summary>
        public static readonly string PDF_CONNECTOR = "RaltaRix.Pdf.PdfConnector.PdfConnector";
        public static readonly string DOCUMENT_TYPE = "RaltaRix.Pdf.PdfConnector.DocumentType";
        public static readonly string TEXT_LANDMARK = "RaltaRix.Pdf.PdfConnector.TextLandmark";
        public static readonly string TEXT_FIELD = "RaltaRix.Pdf.PdfConnector.TextField";
        public static readonly string CHECKBOX_FIELD = "RaltaRix.Pdf.PdfConnector.CheckBoxField";
        public static readonly string INTERACTION_MANAGER = "RaltaRix.Interactions.Controls.InteractionManager";
        public static readonly string GLOBAL_DICTIONARY = "RaltaRix.Interactions.Controls.GlobalDictionary";
        public static readonly string CITRIX_CONTEXT = "Torrovio.Citrix.CitrixContext";
        public static readonly string CITRIX_CONTEXT_NAMESPACE = "RaltaRix.Connectors.Citrix.Design.CitrixContextSolutionItem";
        public static readonly string EXCEL_CONNECTOR_NAMESPACE = "RaltaRix.Office.Excel.ExcelConnector";

        public static readonly string UNIVERSAL_WEB_ADAPTER = "RaltaRix.Adapters.Web.Universal.UniversalWebAdapter";
        public static readonly string MATCH_RULE = "RaltaRix.Adapters.Web.WebBase.MatchRules.VirtualPropertyMatchRule";
        public static readonly string PROPERTY_NAME_ATTRIBUTE = "PropertyName";
        public static readonly string LABEL_HOST = "RaltaRix.Automation.LabelHost";
        public static readonly string JUMP_HOST = "RaltaRix.Automation.JumpHost";
        public static readonly string DYNAMIC_METHOD_INFO = "RaltaRix.DynamicMembers.DynamicMethodInfo";
        public static readonly string PUBLIC_AUTOMATION = "RaltaRix.Automation.PublicAutomation.PublicAutomator";
        public static readonly string XML_ELEMENT_COMPONENT = "RaltaRix.Controls.XML.XmlElementComponent";
        public static readonly string XML_DOCUMENT_COMPONENT = "RaltaRix.Controls.XML.XmlDocumentComponent";
        /// <summary>
        /// Namespace prefix with a trailing dot, so appending a class name gives a full type name
        /// directly; prefix + "Foo" yields "Torrovio.LegacyUpgrade.Shared.Transformations.Foo".
        /// </summary>
        public static readonly string TRANSFORMATION_PREFIX = "Torrovio.LegacyUpgrade.Shared.Transformations.";
        public static readonly string RALTARIX_MESSAGE_DETAILS = "RaltaRix.ApplicationFramework.MessageManifest.MessageDetails";
        /// <summary>
        /// Assembly-qualified form: the full type name, a comma, then the assembly's simple name,
        /// as Type.GetType accepts. MESSAGE_DETAILS_ASSEMBLY follows the same pattern, and each
        /// _ASSEMBLY value begins with the string of the field above it.
        /// </summary>
        public static readonly string RALTARIX_MESSAGE_DETAILS_ASSEMBLY = "RaltaRix.ApplicationFramework.MessageManifest.MessageDetails, RaltaRix.ApplicationFramework";
        public static readonly string MESSAGE_DETAILS = "Torrovio.Controls.Services.MessageDetails";
        public static readonly string MESSAGE_DETAILS_ASSEMBLY = "Torrovio.Controls.Services.MessageDetails, Torrovio.Controls";
        /// <summary>
        /// Simple assembly name only, equal to the part after the comma in
        /// MESSAGE_DETAILS_ASSEMBLY.
        /// </summary>
        public static readonly string TORROVIO_CONTROLS_ASSEMBLY = "Torrovio.Controls";

        public static readonly string SCHEMA_PROVIDER = "SchemaProvider";
        public static readonly string ENTRY_BLOCK_TYPE_NAME = "RaltaRix.Automation.Design.ConnectionBlocks.EntryPointExecuteBlock";
    }
}
