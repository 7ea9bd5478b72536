/*
 * Designer support for browser dialogs. DialogParentDesigner makes the dialog container a root
 * target whose name is built from "Dialogs". VirtualBrowserDialogDesigner picks the concrete
 * dialog control type for a target, places it under the adapter's dialog parent, and names it
 * after that type. Its subclasses change only matching or naming: generic dialogs match by their
 * auto children, print dialogs by text or virtual class name, and system dialogs take their name
 * from the target's own name.
 */
using System;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Controls.Dialogs;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Web.Universal;

namespace RaltaRix.Adapters.Web.WebBase.Design.UIAutomation.Dialogs
{
    public class DialogParentDesigner : TargetDesigner
    {
        private const string DIALOG_PARENT_BASE_NAME = "Dialogs";

        public override Type GetControlType()
        {
            return typeof(DialogParent);
        }

        protected override string CreateUniqueName()
        {
            return base.CreateUniqueName(DIALOG_PARENT_BASE_NAME);
        }

        protected override ITarget GetParentTarget(IControl control)
        {
            //dialogs are top level -- force them to be roots
            return null;
        }
    }


    public class VirtualBrowserDialogDesigner : VirtualControlDesigner
    {
        private VirtualBrowserDialogTarget DialogTarget
        {
            get { return Target as VirtualBrowserDialogTarget; }
        }

        public override Type GetControlType()
        {
            //special check -- need to figure out if there's a browser dialog control that claims
            //to support the given target type.  If not, resort to the generic browser dialog
            Type controlType = typeof(BrowserDialog);
            // Prototypes are tried in array order, and the first whose SupportsTargetType accepts
            // the target's runtime type wins, so the order of sSupportedDialogs decides ties; with
            // no match the result stays BrowserDialog.
            foreach (BrowserDialog control in sSupportedDialogs)
            {
                if (control.SupportsTargetType(Target.GetType()))
                {
                    controlType = control.GetType();
                    break;
                }
            }

            return controlType;
        }

        /// <summary>
        /// Shared static instances used only as prototypes for the SupportsTargetType check;
        /// GetControlType returns their types, not the instances.
        /// </summary>
        private static BrowserDialog[] sSupportedDialogs = new BrowserDialog[]
        {
            new SystemDialog(),
            new AlertDialog(),
            new ConfirmDialog(),
            new PromptDialog(),
            new GenericDialog(),
            new PrintDialog()
        };

        /// <summary>
        /// Returns the dialog parent control of the universal matching service, falling back
        /// to the default parent control when there is none
        /// </summary>
        protected override IControl GetParentControl(IControl control)
        {
            IUniversalHtmlMatchingService matchingSvcs = HtmlUtilities.GetUniversalHtmlMatchingService(Adapter);

            IControl dialogs = matchingSvcs.DialogParentControl;
            if (dialogs == null)
            {
                dialogs = base.GetParentControl(control);
            }

            return dialogs;
        }
 
        protected override ITarget GetParentTarget(IControl control)
        {
            // The parent target comes from the adapter itself, cast to UniversalWebAdapter, rather
            // than from the control's ancestry.
            return (Adapter as UniversalWebAdapter).DialogParentTarget; 
        }

        protected override ITargetProvider GetParentTargetProvider(IControl control)
        {
            return Adapter; 
        }


        protected override string CreateUniqueName()
        {
            // The name follows the type chosen by GetControlType, so a target accepted by
            // AlertDialog gets a name built from "AlertDialog" and an unmatched one gets a name
            // built from "BrowserDialog".
            Type ctrlType = GetControlType();
            return base.CreateUniqueName(ctrlType.Name);
        }

    }

    public class VirtualBrowserGenericDialogDesigner : VirtualBrowserDialogDesigner
    {
        protected override bool CreateGeneralPropertyMatchRules(IMatchControl control, ITargetProvider provider)
        {
            // Generic dialogs replace the general property rules with a single
            // auto-control-children match rule.
            return CreateAutoControlChildrenMatchRule(control, provider);
        }

        public override void InitializeControl(IControl control)
        {
            // Base initialization runs first; CreatedPost191 is then set only when the control
            // really is a GenericDialog, and other controls pass through unchanged.
            base.InitializeControl(control);

            GenericDialog generic = control as GenericDialog;
            if (generic != null)
                generic.CreatedPost191 = true;
        }
    }

    public class VirtualBrowserPrintDialogDesigner : VirtualBrowserDialogDesigner
    {
        protected override bool CreateGeneralPropertyMatchRules(IMatchControl control, ITargetProvider provider)
        {
            // The class-name rule is tried only when the text rule returns false, because ||
            // short-circuits.
            return CreateTextMatchRule(control, provider) || CreateVirtualClassNameMatchRule(control, provider);
        }
    }

    public class VirtualBrowserSystemDialogDesigner : VirtualBrowserDialogDesigner
    {
        protected override string CreateUniqueName()
        {
            // A null target name becomes empty and spaces are stripped, so a target named "Save
            // As" yields the base name "SaveAsDialog" and a nameless one yields just "Dialog".
            string name = Target.Name ?? string.Empty;
            name = name.Replace(" ", string.Empty);

            return base.CreateUniqueName(name + "Dialog");
        }
    }
}
