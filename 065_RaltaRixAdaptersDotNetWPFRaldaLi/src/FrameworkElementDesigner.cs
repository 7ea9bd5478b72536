using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.DotNet.WPF.Design
{
    /// <summary>
    /// The designer that the designers of WPF framework element targets share; the control type
    /// each designs is given by the derived designer.
    /// </summary>
    public class FrameworkElementDesigner : VirtualControlDesigner
    {
    }
}
