/*
 * Edge-specific UI Automation heuristics. A print dialog is a document element whose value equals
 * the Edge print page, and an HTML popup is an element of the Chrome framework whose class name is
 * not the generic dialog class.
 */
using RaltaRix.Adapters.Web.Universal.Common;
using UIAutomationClient;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    internal class EdgeUIAutomationHeuristics : BrowserUIAutomationHeuristics
    {
        private const string PRINT_DOCUMENT_VALUE = "edge://print/";
        private const string ClassName = nameof(EdgeUIAutomationHeuristics);
        private const string EDGE_GENERIC_DIALOG_CLASSNAME = "RootView";

        /// <summary>
        /// Tests only the given element, not its descendants; dialogElement is that element on a
        /// match and null otherwise.
        /// </summary>
        protected override bool IsPrintDialog(IUIAutomationElement element, out IUIAutomationElement dialogElement)
        {
            dialogElement = null;
            if (element.CurrentControlType == UIA_ControlTypeIds.UIA_DocumentControlTypeId &&
                (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as string) == PRINT_DOCUMENT_VALUE)
            {
                dialogElement = element;
            }

            return dialogElement != null;
        }

        protected override bool IsHtmlPopupDialog(IUIAutomationElement element)
        {
            // Any element outside the Chrome framework is rejected before its class name is read.
            if (element.CurrentFrameworkId != CHROME_FRAMEWORK_ID)
            {
                return false;
            }

            return element.CurrentClassName != EDGE_GENERIC_DIALOG_CLASSNAME;
        }
    }
}
