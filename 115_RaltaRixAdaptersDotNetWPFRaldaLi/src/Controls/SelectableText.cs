/*
 * Adds a read-only ToolTipText property to a text box control. Each read resolves the target
 * through VerifyTarget, casts it to ISelectableTextTarget and returns that target's ToolTipText.
 */
using System.ComponentModel;
using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin.Controls
{
    public class SelectableText : RaltaRix.Adapters.Controls.TextBox
    {
        /// <summary>
        /// Hidden serialization and Browsable(false) keep this value out of designer-generated code
        /// and out of the property grid, so it is reachable only from code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("Appearance")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("")] 
        public virtual string ToolTipText
        {
            get
            {
                ISelectableTextTarget selectableTextTarget = VerifySelectableTextTarget();
                return selectableTextTarget.ToolTipText;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Autonomous)]
        public virtual ISelectableTextTarget VerifySelectableTextTarget()
        {
            return VerifyTarget() as ISelectableTextTarget;
        }
    }
}
