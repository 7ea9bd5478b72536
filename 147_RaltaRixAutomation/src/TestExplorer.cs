using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Design;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    /// <summary>
    /// The design component of a project's unit-tests file (the test explorer). It holds no
    /// automation logic of its own: it marks the folder of the project's global automators.
    /// </summary>
    [Designer("Torrovio.Testing.Design.TestExplorerDesigner, Torrovio.Testing.Design", typeof(IRootDesigner))]
    [DesignTimeVisible(false)]
    [ToolboxItem(false)]
    [Runnable(false)]
    [Importable(false)]
    [DesignComponentInfo(DesignComponentKind.TestExplorer)]
    [PropertyViewer(false)]
    public class TestExplorer : DesignComponent
    {
    }
}
