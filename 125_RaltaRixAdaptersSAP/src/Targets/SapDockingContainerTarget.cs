namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// An SAP GUI's Docking container.
    /// </summary>
    public class SapDockingContainerTarget : SapContainerFormTarget
    {
    }
}
