namespace RaltaRix.Adapters.SAP.Targets
{
    using System.ComponentModel;

    using RaltaRix.Adapters.Virtual.VirtualTargets;

    /// <summary>
    /// Represents an SAP button.
    /// </summary>
    [Designer("RaltaRix.Adapters.SAP.Design.SapButtonDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapButtonTarget : VirtualButton
    {

    }
}
