/*
 * Designs a browser form window, handing hit-testing to the browser's dynamic-form designer with
 * its own target as the window. The browser and its designer are looked up again on every access
 * and never cached. Highlighting does nothing, selection is allowed in every mode, and no parent
 * target is reported.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Design {
  /// <summary>
  /// Designer for VirtualBrowserFormTarget
  /// </summary>
  public class VirtualBrowserFormTargetDesigner : InterrogationTargetDesigner {

    protected VirtualBrowserFormTarget BrowserFormTarget {
      get {
        return this.Target as VirtualBrowserFormTarget;
      }
    }

    /// <summary>
    /// Resolved through the adapter's HTML matching service on each read.
    /// </summary>
    protected VirtualBrowserTarget Browser {
      get {
        var uwaHtmlMatchingService = HtmlUtilities.GetUniversalHtmlMatchingService(this.Adapter);
        return uwaHtmlMatchingService.VirtualBrowser;
      }
    }

    /// <summary>
    /// Null when there is no browser or its designer is not a
    /// VirtualBrowserDynamicFormTargetDesigner.
    /// </summary>
    protected VirtualBrowserDynamicFormTargetDesigner VirtualBrowserDesigner {
      get {
        var virtualBrowser = this.Browser;
        if (virtualBrowser != null)
          return TargetDesignerContainer.GetDesigner(virtualBrowser) as VirtualBrowserDynamicFormTargetDesigner;
        return null;
      }
    }

    /// <summary>
    /// Returns null whenever no dynamic-form browser designer is found, so only tabbed browsers
    /// resolve elements here.
    /// </summary>
    public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode) {
      var virtualBrowserDesigner = this.VirtualBrowserDesigner;
      if (virtualBrowserDesigner != null)
        return virtualBrowserDesigner.GetDesignerAtPoint(BrowserFormTarget, point, mode);
      return null;
    }

    public override void FlashHighlight() {
      // stub not yet supported in UWA
    }

    public override Type GetControlType() {
      return typeof(VirtualBrowserFormTarget);
    }

    protected override ITarget GetParentTarget(IControl control) {
      return null;
    }

    protected override bool AllowSelection(string mode) {
      return true;
    }

  }
}
