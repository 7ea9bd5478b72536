using System.ComponentModel;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// Represents an SAP GUI frontend
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapFrontendDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapFrontendTarget : Form
    {
    }
}
