/*
 * Decides, for each UI Automation event, whether the event's element marks a browser dialog and
 * which dialog target type should wrap it. ShouldCreateDialog reads the element's properties for
 * tracing and then dispatches by event type. Window events match only the Win32 dialog class.
 * Focus-changed events try the print check before the generic check. Synthesized events try the
 * generic check alone. Subclasses supply the browser-specific print and HTML-popup tests, and
 * IsGenericDialog uses the popup test to reject some dialogs. Results come back through out
 * parameters, and dialogType is set only on a path that returns true.
 */
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Diagnostics;
using Torrovio.UIAutomation;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.UIAutomation.EventHandlers;
using UIAutomationClient;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    /// <summary>
    /// Holds the shared dispatch; a subclass must supply IsPrintDialog and IsHtmlPopupDialog and
    /// may override the window and synthesized handlers.
    /// </summary>
    internal abstract class BrowserUIAutomationHeuristics
    {
        protected const string WIN32_DIALOG_CLASSNAME = "#32770";
        /// <summary>
        /// Caps how many elements IsGenericDialog inspects: the starting element plus at most nine
        /// of its ancestors.
        /// </summary>
        private const int GENERIC_DIALOG_MAX_ANCESTOR_SEARCH = 10;
        private const string ClassName = "BrowserUIAutomationHeuristics";
        protected const string CHROME_FRAMEWORK_ID = "Chrome";

        /// <summary>
        /// Determine if this is a print dialog
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="dialogElement">dialog element</param>
        protected abstract bool IsPrintDialog(IUIAutomationElement element, out IUIAutomationElement dialogElement);

        /// <summary>
        /// Lets a subclass veto a dialog that IsGenericDialog has found; returning true makes
        /// IsGenericDialog return false for that element.
        /// </summary>
        protected abstract bool IsHtmlPopupDialog(IUIAutomationElement element);

        /// <summary>
        /// Returns true and fills dialogElement and dialogType when the event's element should
        /// become a dialog target; any event type other than the three handled falls through with
        /// false and both outputs null.
        /// </summary>
        public bool ShouldCreateDialog(
            UIAutomationEventType eventType,
            IUIAutomationElement element,
            EventHandlerEventArgs eventArgs,
            out IUIAutomationElement dialogElement,
            out Type dialogType)
        {
            string method = $"{ClassName}.{"ShouldCreateDialog"}";

            bool createDialog = false;
            dialogElement = null;
            dialogType = null;

            // An element that no longer exists is rejected before any of its Current properties
            // are read.
            if (!UIAutomationUtilities.ElementExists(element))
            {
                return false;
            }

            string className = element.CurrentClassName;
            string name = element.CurrentName;
            string controlType = element.CurrentLocalizedControlType;
            // The value is used only in the trace text; a missing or non-string value becomes null
            // through the as cast.
            string value = element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as string;

            switch (eventType)
            {
                case UIAutomationEventType.Window:
                    // Window events are expected to carry WindowEventArgs, because args.EventId is
                    // read for the trace.
                    WindowEventArgs args = eventArgs as WindowEventArgs;
                    Diagnostic.TraceVerbose(
                        TraceCategory.WEB,
                        $"{method} [Window]: eventType={args.EventId}, name={name}, className={className}, controlType={controlType}");

                    // dialogElement and dialogType are passed by ref so the handlers write
                    // straight into this method's out parameters.
                    if (HandleWindowEvent(element, className, ref dialogElement, ref dialogType))
                    {
                        createDialog = true;
                    }
                    break;

                case UIAutomationEventType.FocusChanged:
                    Diagnostic.TraceVerbose(
                        TraceCategory.WEB,
                        $"{method} [FocusChanged]: name={name}, className={className}, controlType={controlType} value={value}");

                    // Because the print check runs first, a print dialog that would also pass the
                    // generic check is reported as a print dialog.
                    if (HandleFocusChangedEvent(element, eventArgs, ref dialogElement, ref dialogType))
                    {
                        createDialog = true;
                    }
                    break;

                case UIAutomationEventType.Synthesized:
                    Diagnostic.TraceVerbose(
                        TraceCategory.WEB,
                        $"{method} [Synthesized]: name={name}, className={className}, controlType={controlType} value={value}");

                    if (HandleSynthesizedEvent(element, eventArgs, ref dialogElement, ref dialogType))
                    {
                        createDialog = true;
                    }
                    break;
            }

            return createDialog;
        }

        /// <summary>
        /// Only focus-changed events are marked for deferral; window and synthesized events are
        /// always evaluated at once.
        /// </summary>
        public bool ShouldDeferUIAutomationEvent(UIAutomationEventType eventType)
        {
            return eventType == UIAutomationEventType.FocusChanged;
        }

        /// <summary>
        /// The base version matches only elements whose class is the Win32 dialog class; it is
        /// virtual so a subclass can add more matches.
        /// </summary>
        protected virtual bool HandleWindowEvent(
            IUIAutomationElement element,
            string className,
            ref IUIAutomationElement dialogElement,
            ref Type dialogType)
        {
            string method = $"{ClassName}.{"HandleWindowEvent"}";

            if (className == WIN32_DIALOG_CLASSNAME)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{method}: Found System dialog");
                dialogElement = element;
                dialogType = typeof(VirtualBrowserSystemDialogTarget);
                return true;
            }
            return false;
        }

        private bool HandleFocusChangedEvent(
            IUIAutomationElement element,
            EventHandlerEventArgs eventArgs,
            ref IUIAutomationElement dialogElement,
            ref Type dialogType)
        {
            string method = $"{ClassName}.{"HandleFocusChangedEvent"}";

            // Check Print Dialog
            if (IsPrintDialog(element, out dialogElement))
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{method}: Found Print dialog");
                // dialogElement was already set by IsPrintDialog and may be an ancestor of the
                // focused element rather than the element itself.
                dialogType = typeof(VirtualBrowserPrintDialogTarget);
                return true;
            }

            // Check Generic (Dialog LocalizedControlType)
            if (IsGenericDialog(element, out dialogElement))
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{method}: Found Generic dialog");
                // As with the print case, the reported element is the dialog ancestor that
                // IsGenericDialog found, not necessarily the focused one.
                dialogType = typeof(VirtualBrowserGenericDialogTarget);
                return true;
            }

            return false;
        }

        protected virtual bool HandleSynthesizedEvent(
            IUIAutomationElement element,
            EventHandlerEventArgs eventArgs,
            ref IUIAutomationElement dialogElement,
            ref Type dialogType)
        {
            string method = $"{ClassName}.{"HandleSynthesizedEvent"}";

            // Synthesized events come from polling such as ChromePermissionDialogPolling, so only
            // the generic test applies here.
            if (IsGenericDialog(element, out dialogElement))
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, $"{method}: Found Generic dialog");
                dialogType = typeof(VirtualBrowserGenericDialogTarget);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks up the control view from element and stops at the first dialog it meets, which
        /// alone decides the result.
        /// </summary>
        protected bool IsGenericDialog(IUIAutomationElement element, out IUIAutomationElement dialogElement)
        {
            dialogElement = null;
            // Example: for a focused button whose dialog is three levels up, the checks at i = 0,
            // 1 and 2 fail and the check at i = 3 matches. A dialog ten or more levels up is never
            // reached.
            for (int i = 0; i < GENERIC_DIALOG_MAX_ANCESTOR_SEARCH; i++)
            {
                if (UIAutomationUtilities.IsDialog(element))
                {
                    // A Win32 dialog or an HTML popup ends the search with false rather than being
                    // skipped, so any dialog above it is never considered.
                    if (element.CurrentClassName == WIN32_DIALOG_CLASSNAME || IsHtmlPopupDialog(element))
                    {
                        return false;
                    }
                    dialogElement = element;
                    return true;
                }
                // A null parent means the walk reached the top of the tree, so the loop ends early
                // with no dialog.
                if ((element = UIAutomationUtilities.UIAutomation.ControlViewWalker.GetParentElement(element)) == null)
                {
                    break;
                }
            }

            return false;
        }
    }
}
