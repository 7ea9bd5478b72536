/*
 * Gives document targets that sit inside a print dialog their own naming and matching: they are
 * named from "Document" and matched by text only, while every other document target keeps the base
 * designer's behaviour. Both overrides use the same ancestry check, which is computed only when
 * first needed.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;

namespace RaltaRix.Adapters.Web.WebBase.Design.UIAutomation

{
    public class VirtualUIAutomationDocumentTargetDesigner : VirtualControlDesigner
    {
        private const string GENERIC_NAME = "Document";
        private bool? mIsDescendantOfPrintDialog;
        protected override string CreateUniqueName()
        {
            if (IsDescendantOfPrintDialog)
            {
                return CreateUniqueName(GENERIC_NAME);
            }

            return base.CreateUniqueName();
        }
        protected override bool CreateGeneralPropertyMatchRules(IMatchControl control, ITargetProvider provider)
        {
            if (IsDescendantOfPrintDialog)
            {
                return CreateTextMatchRule(control, provider);
            }

            return base.CreateGeneralPropertyMatchRules(control, provider);
        }
        private bool IsDescendantOfPrintDialog
        {
            get
            {
                // The ancestry walk runs only on the first read; the nullable field caches the
                // answer, so later reads return it without walking again.
                if (!mIsDescendantOfPrintDialog.HasValue)
                {
                    mIsDescendantOfPrintDialog = false;

                    //find ancestor dialog parent
                    for (ITarget parentTarget = Target.ParentTarget; parentTarget != null; parentTarget = parentTarget.ParentTarget)
                    {
                        if (parentTarget is VirtualBrowserPrintDialogTarget)
                        {
                            mIsDescendantOfPrintDialog = true;
                            break;
                        }
                    }
                }

                return (bool)mIsDescendantOfPrintDialog;
            }
        }
    }
}
