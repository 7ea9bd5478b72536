using System.ComponentModel;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// Represents an SAP label.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapLabelDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapLabelTarget : VirtualLabel
    {
    }
}
