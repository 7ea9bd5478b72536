/*
 * Designs the download manager target: it produces DownloadManager controls with the fixed name
 * "DownloadManager" and reports no parent target. It takes no part in hit-testing, highlighting or
 * selection in any mode.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Automation.Actions;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Design
{
  public class VirtualBrowserDownloadManagerDesigner : InterrogationTargetDesigner
  {
    public override Type GetControlType() {
      return typeof(DownloadManager);
    }

    /// <summary>
    /// Returns null, so hit-testing never resolves to an element inside the download manager.
    /// </summary>
    public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode) {
      return null;
    }

    public override void FlashHighlight() {
    }

    protected override string CreateUniqueName() {
      return "DownloadManager";
    }

    protected override Adapters.ITarget GetParentTarget(IControl control) {
      return null;
    }

    protected override bool AllowSelection(string mode) {
      return false;
    }
  }
}
