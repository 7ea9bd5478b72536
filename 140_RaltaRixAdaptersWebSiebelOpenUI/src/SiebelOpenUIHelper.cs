/*
 * Finds the Siebel Open UI view shown in a browser document and returns its view target. A page
 * script call returns the view object, and the browser's virtual control container maps that
 * object to a target. Any failure is traced and published, and the method returns null instead of
 * throwing.
 */
using System;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;

namespace RaltaRix.Adapters.Web.SiebelOpenUI
{
    public static class SiebelOpenUIHelper
    {
        public static SiebelOpenUIViewTarget GetTargetForCurrentView(VirtualHtmlDocumentTarget document)
        {
            try
            {
                object objView = document.InvokeScript("raltarix_getOpenUIView");
                // A browser that is not a VirtualControlContainer makes this cast throw, and the
                // catch below handles it like a script failure.
                ITarget target = ((VirtualControlContainer)document.Browser).GetVirtualTargetForVirtualInterface(objView, false);

                // `as` yields null when the mapped target is not a SiebelOpenUIViewTarget.
                return target as SiebelOpenUIViewTarget;

            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.WEB, ((RaltaRix.Adapters.Virtual.VirtualTargets.VirtualObject)document).Adapter,
                    document, "SiebelOpenUIHelper.GetTargetForCurrentView: raltarix_getOpenUIView threw an exception");
                Diagnostic.PublishException(ex);
            }
            return null;

        }
    }
}
