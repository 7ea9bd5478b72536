namespace Torrovio.Studio.ViewModels
{
    /// <summary>Values that represent AddType.</summary>
    public enum AddType
    {
        /// <summary>An enum constant representing the container option.</summary>
        Container,

        /// <summary>An enum constant representing the asset container option.</summary>
        AssetContainer,

        /// <summary>An enum constant representing the automation option.</summary>
        Automation,

        /// <summary>An enum constant representing the automation set option.</summary>
        AutomationSet,

        /// <summary>An enum constant representing the application option.</summary>
        Application,

        /// <summary>An enum constant representing the winform option.</summary>
        WinForm,

        /// <summary>An enum constant representing the bar option.</summary>
        AppBar,

        /// <summary>An enum constant representing the citrix context option.</summary>
        CitrixContext,

        /// <summary>An enum constant representing the folder option.</summary>
        Folder,

        /// <summary>An enum constant representing the C# code option.</summary>
        CSharpCode,

        /// <summary>Add a new asset to the workspace.</summary>
        Asset,

        /// <summary>An enum constant representing the 'Existing item' option.</summary>
        ExistingItem,

        /// <summary> An enum constant representing the 'Environment overrides' option. </summary>
        EnvironmentOverrides,

        /// <summary> An enum constant representing the 'Miscellaneous Folder' option. </summary>
        MiscellaneousFilesFolder,

        /// <summary>An enum constant representing the 'Torrovio test' option.</summary>
        TestExplorer,

        /// <summary>An enum constant representing the 'More...' option.</summary>
        More,
    }
}
