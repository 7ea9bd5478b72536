/*
 * Handles WPF controls whose runtime type name equals mSelectableTextTypeName, treating them as
 * TextBoxes through WPFTextBoxTranslator and exposing them as ISelectableText. Supports matches on
 * the full type-name string, and the two name methods return assembly-qualified names only for
 * such objects. GetToolTipText resolves the control as a TextBox and finds the first attached
 * HoverPopup behavior. It reads that behavior's Details property by reflection and returns the
 * Text of the value when it is also a selectable text control.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;
using Torrovio.Remoting;


using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces;

namespace RaltaRix.Translators.DotNet.WPF.RaldaLin
{
    public class RaldaLinSelectableTextTranslator : WPFTextBoxTranslator, ISelectableText
    {
        private readonly String mSelectableTextTypeName = "Fmr.Iaw.Interactivity.Wpf.Controls.SelectableText";
        private readonly String mHoverPopupTypeName = "Fmr.Iaw.Interactivity.HoverPopup";
        #region Constructor(s)

        public RaldaLinSelectableTextTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        #endregion Constructor(s)

        /// <summary>
        /// Requires an exact match on GetType().ToString(), so subclasses of the selectable text
        /// type are not accepted; null returns false before GetType is called.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
                return false;

            if (o.GetType().ToString() == mSelectableTextTypeName)
                return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces.ISelectableText, RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces";

            return String.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
                return "RaltaRix.Adapters.DotNet.WPF.RaldaLin.SelectableTextTarget, RaltaRix.Adapters.DotNet.WPF.RaldaLin";

            return String.Empty;
        }

        public String GetToolTipText(ref ObjectUri o)
        {
            TextBox textbox = base.GetUIElement<TextBox>(o);

            // A control that cannot be resolved as a TextBox raises ArgumentNullException on o.
            if (textbox == null)
                throw new ArgumentNullException("o");

            String cellValue = String.Empty;
            // Non-HoverPopup behaviors are skipped; the first HoverPopup ends the loop whether or
            // not it yields text, leaving the empty string on any failed step.
            foreach (var behavior in Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(textbox))
            {
                if (behavior.GetType().ToString() != mHoverPopupTypeName)
                {
                    continue;
                }
                //Get the HoverPopup Behavior 'Details' Property
                PropertyInfo details = behavior.GetType().GetProperty("Details");
                if (details == null)
                {
                    break;
                }

                //Get the Value of the 'Details' Property
                var detailsValue = details.GetValue(behavior, null);

                // Details must be another selectable text control; Supports also returns false for
                // null, so an unset Details ends the search here.
                if (!this.Supports(detailsValue))
                {
                    break;
                }

                // The as-cast covers a name-matched object that is not a TextBox, which leaves
                // cellValue empty.
                var textDetails = detailsValue as TextBox;

                if (textDetails == null)
                {
                    break;
                }
                cellValue = textDetails.Text;
                break;
            }

            return cellValue;
        }

        public void SetToolTipText(ref ObjectUri o, ref string value)
        {
            throw new NotImplementedException();
        }
    }
}
