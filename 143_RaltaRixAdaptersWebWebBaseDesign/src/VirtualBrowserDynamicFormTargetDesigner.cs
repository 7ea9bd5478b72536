/*
 * Designs dynamic-form browser targets, adding hit-testing within one browser window and showing
 * no window verbs.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Automation.Actions;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Web.WebBase.Design {
  public class VirtualBrowserDynamicFormTargetDesigner : VirtualBrowserDesigner
  {
    /// <summary>
    /// Hit-tests the active document of the given window and returns null when that document has no
    /// interrogation designer; VirtualBrowserFormTargetDesigner calls this with its own form
    /// target.
    /// </summary>
    public virtual IInterrogationTargetDesigner GetDesignerAtPoint(IBrowserWindow browserWindow, Point point, string mode) {
      var virtualHtmlDocumentTarget = VirtualBrowserTarget.GetActiveDocument(browserWindow);
       var designer = TargetDesignerContainer.GetDesigner(virtualHtmlDocumentTarget) as IInterrogationTargetDesigner;
       if (designer != null)
         designer = (designer as IInterrogationTargetProvider).GetDesignerAtPoint(point, mode);
      return designer;
    }

    protected override void AddWindowVerbs(IList<DesignerVerb> verbs) {
    }
  }
}
