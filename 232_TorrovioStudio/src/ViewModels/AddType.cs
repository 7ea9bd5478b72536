/*
 * Kinds of item an "Add" action can create, from containers and automations to existing items and
 * More; values are fixed explicitly from 0 to 15.
 */
namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Type of item "Add" action
    /// </summary>
    public enum AddType
    {
        Container = 0,
        AssetContainer=1,
        Automation = 2,
        AutomationSet = 3,
        Application = 4,
        WinForm = 5,
        AppBar = 6,
        CitrixContext = 7,
        Folder = 8,
        CSharpCode = 9,
        Asset = 10,
        ExistingItem = 11,
        EnvironmentOverrides = 12,
        MiscellaneousFilesFolder = 13,
        TestExplorer = 14,
        More=15
    }
}
