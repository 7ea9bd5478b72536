/*
 * Holds label strings and the KnownFileType enum, whose Description attributes give each kind of
 * file its display text.
 */
using System.ComponentModel;

namespace Torrovio.Core
{
    /// <summary>
    /// Display labels kept as exact strings, with spaces and case included.
    /// </summary>
    public static class FileConsts
    {
        public const string UI_CONNECTORS = @"UI Connectors";
        public const string EXTENSIONS = @"Extensions";
        public const string ASSETS = @"Assets";
        public const string MISCELLANEOUS = @"Miscellaneous Files";
        public const string UNIT_TESTS = @"Unit tests";
    }

    /// <summary>
    /// Values follow declaration order with Unknown as zero. An unset value therefore reads as
    /// Unknown, and inserting a member shifts every later value.
    /// </summary>
    public enum KnownFileType
    {
        Unknown,
        [Description("Automation")]
        Automation,
        [Description("Form")]
        WinForm,
        [Description("Application bar")]
        AppBar,
        [Description("Project Configuration")]
        Configuration,
        /// <summary>
        /// Display text does not always follow the member name. Adapter reads Application and
        /// AutomationSet reads Utility. Configuration reads Project Configuration while
        /// EnvironmentOverrides reads Configuration, so lookups by display text must use the exact
        /// string.
        /// </summary>
        [Description("Application")]
        Adapter,
        [Description("Globals")]
        GlobalContainer,
        [Description("Asset globals")]
        AssetGlobalContainer,
        [Description("Miscellaneous")]
        Miscellaneous,
        [Description("Code")]
        Code,
        [Description("Xml document")]
        Xml,
        [Description("Text document")]
        Text,
        [Description("Citrix context")]
        CitrixContext,
        [Description("Configuration")]
        EnvironmentOverrides,
        [Description("Text application")]
        TextAdapter,
        [Description("Utility")]
        AutomationSet,
        [Description("Unit tests")]
        TestExplorer,
        [Description("Project")]
        ProjectAsset,
        [Description("Resource")]
        DesignElementResource,
        [Description("Skin")]
        Skin,
        [Description("Connector")]
        Connector,
        [Description("Listener")]
        Listener,
        [Description("Page")]
        Page,
        [Description("Functions")]
        AdapterFunctions,
        [Description("Scripts")]
        AdapterScripts,
        [Description("Flow action")]
        FlowAction,
        [Description("Branch")]
        Branch,
        [Description("Asset")]
        Asset,
        [Description("Data adapter")]
        DataAdapter,
        [Description("Span code")]
        SpanCode,
        [Description("Extended data")]
        ExtendedData,
        [Description("Add-in")]
        AddIn,
        [Description("UI asset")]
        UiAsset,
        // the file type the workspace monitor assigns no dependencies to; no designer of this version opens it
        [Description("Icf")]
        Icf,
        // the list and the SnA application the container designer names; no designer of this version opens them
        List,
        /// <summary>
        /// This member and List carry no Description attribute, unlike the members above them.
        /// </summary>
        SnAApplication,
    }
}
