namespace RaltaRix.Adapters.SAP.Targets
{
    /// <summary>
    /// An SAP GUI toolbar (an "Afx:" window whose virtual type is "SAP_Toolbar"): a container whose buttons the
    /// SAP broker reports as virtual controls, out of process like those of the SAP form.
    /// SapTargetFactory creates and initializes it.
    /// </summary>
    public class SapToolbarTarget : SapContainerFormTarget
    {
    }
}
