using System.ComponentModel;
using RaltaRix.Adapters.Virtual;

namespace RaltaRix.Adapters.AWD.Targets
{
    /// <summary>
    /// Represents an AWD Form.
    /// </summary>
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualControlContainerWindowDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class AWDFormTarget : VirtualControlContainer
    {

    }
}
