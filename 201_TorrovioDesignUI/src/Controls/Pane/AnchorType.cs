/*
 * Named values for toolbar, explorer, property grid and status anchors; All comes first, so it is
 * the enum's default value of 0.
 */
namespace Torrovio.Design.UI.Controls.Pane
{
    public enum AnchorType
    {
        All,
        ToolbarCustom,
        ToolbarCommon,
        ToolbarDebugStep,
        ToolbarAction,
        ToolbarZoom,
        ToolbarEnvironmentOverride,
        ToolbarDebug,
        ToolbarRun,
        ToolbarTest,
        ExplorerPreview,
        Explorer,
        ExplorerPalette,
        ExplorerToolbox,
        ExplorerCustomPanel,
        PropertyGrid,
        DesignerStatus
    }
}
