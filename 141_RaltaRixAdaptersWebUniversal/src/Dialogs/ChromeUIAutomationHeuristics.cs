using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
using Torrovio.UIAutomation;
using UIAutomationClient;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    internal class ChromeUIAutomationHeuristics : BrowserUIAutomationHeuristics
    {
        private const string PRINT_DOCUMENT_VALUE = "chrome://print/";
        /// <summary>
        /// Number of ancestor levels FindAncestor may climb from a focused button when looking for
        /// the print document.
        /// </summary>
        private const int MAX_ANCESTOR_SEARCH_DEPTH = 5;

        private const string CHROME_GENERIC_DIALOG_CLASSNAME = "RootView";
        private const string ClassName = nameof(ChromeUIAutomationHeuristics);

        /// <summary>
        /// Determine if this is a print dialog
        /// </summary>
        /// <param name="element">element</param>
        /// <param name="dialogElement">dialog element</param>
        protected override bool IsPrintDialog(IUIAutomationElement element, out IUIAutomationElement dialogElement)
        {
            dialogElement = null;
            // Control types other than button and document never match, so dialogElement stays
            // null and the method returns false.
            var controlType = element.CurrentControlType;
            switch (controlType)
            {
                // A button took the event: hunt for an ancestor document whose value is "chrome://print/"
                case UIA_ControlTypeIds.UIA_ButtonControlTypeId:
                    // The matching ancestor, not the button, becomes the dialog element; it stays
                    // null when no ancestor within the depth limit matches.
                    dialogElement = UIAutomationUtilities.FindAncestor(
                        element,
                        MAX_ANCESTOR_SEARCH_DEPTH,
                        (ancestor) =>
                        {
                            // A missing value becomes the text "null", which can never equal the
                            // print URL, so the comparison needs no separate null check.
                            string ancestorValue = ancestor.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as String ?? "null";
                            bool ret = ancestor.CurrentControlType == UIA_ControlTypeIds.UIA_DocumentControlTypeId && ancestorValue == PRINT_DOCUMENT_VALUE;

                            return ret;
                        }
                    );

                    break;

                // The document itself took the event
                case UIA_ControlTypeIds.UIA_DocumentControlTypeId:
                    if (element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_ValueValuePropertyId) as String == PRINT_DOCUMENT_VALUE)
                    {
                        dialogElement = element;
                    }
                    break;
            }

            return dialogElement != null;
        }

        protected override bool IsHtmlPopupDialog(IUIAutomationElement element)
        {
            // Elements outside the Chrome framework are never treated as popups, so
            // IsGenericDialog accepts them.
            if (element.CurrentFrameworkId != CHROME_FRAMEWORK_ID)
            {
                return false;
            }

            // Within Chrome only RootView elements pass as generic dialogs; every other Chrome
            // dialog is treated as an HTML popup and rejected.
            return element.CurrentClassName != CHROME_GENERIC_DIALOG_CLASSNAME;
        }
    }
}
