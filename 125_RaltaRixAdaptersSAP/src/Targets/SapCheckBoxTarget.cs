/*
 * Check box target that adds nothing to VirtualCheckBox beyond its designer attribute.
 */
namespace RaltaRix.Adapters.SAP.Targets
{
    using System.ComponentModel;
    using Virtual.VirtualTargets;

    [Designer("RaltaRix.Adapters.SAP.Design.SapCheckBoxDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SapCheckBoxTarget : VirtualCheckBox 
    {
    }
}
