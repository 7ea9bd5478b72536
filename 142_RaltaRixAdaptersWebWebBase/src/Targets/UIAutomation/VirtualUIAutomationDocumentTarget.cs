using System.ComponentModel;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation
{
    /// <summary>
    /// A document element inside a browser dialog (the page of a print preview), reached through UI Automation:
    /// the universal web dialog monitor gives document elements this target type instead of the generic virtual
    /// control. Written from its users (UniversalWebDialogMonitor, VirtualUIAutomationDocumentTargetDesigner).
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.UIAutomation.VirtualUIAutomationDocumentTargetDesigner, RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class VirtualUIAutomationDocumentTarget : VirtualControl
    {
    }
}
