/*
 * Designer tab that is never read-only, flagged with TabAsButtonStyle.
 */
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.ViewModels.Tabs;

[TabDesigner(TabAsButtonStyle = true)]
public class TestExplorerTab( string fileName) : DesignerTab(fileName, false)
{
}
