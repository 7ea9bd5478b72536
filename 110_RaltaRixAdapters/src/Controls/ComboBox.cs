using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.ComponentModel;


namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// Represents an automation-ready ComboBox control.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(System.Windows.Forms.ComboBox))]
    public class ComboBox : RaltaRix.Adapters.Controls.ListControl
    {
        /// <summary>
        /// Gets the type of target to which this control is able to attach.
        /// </summary>
        /// <returns>A type representing the type of target.</returns>
        protected override Type GetAllowedTargetType()
        {
            // Limits attachment to targets assignable to IComboBoxTarget.
            return (typeof(IComboBoxTarget));
        }

        /// <summary>
        /// Gets the number of items in the combo box's dropdown list.
        /// </summary>
        /// <value> The number of items in the combo box's dropdown list. </value>
        [Browsable(false)]
        public int Count
        {
            get
            {
                IComboBoxTarget target = VerifyComboBoxTarget();
                // Counted live on the target on each read.
                return target.Count;
            }
        }

        /// <summary>
        /// Checks to ensure that a target has been connected to this adapter control, that the 
        /// attached target is assignable to the the <see cref="RaltaRix.Adapters.Targets.IComboBoxTarget"/> type, and that the target 
        /// has not already bee closed.
        /// </summary>
        /// <returns>A reference to this control's target.</returns>
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        public virtual IComboBoxTarget VerifyComboBoxTarget()
        {
            // Runs the list-control verification first. The `as` cast then yields null if that
            // target is not an IComboBoxTarget.
            return base.VerifyListControlTarget() as IComboBoxTarget;
        }


        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        public override void SetValue(object value)
        {
            // Unlike CheckBox.SetValue there is no null guard. The converted value always goes to
            // Text, so any override of Text, such as ComboBoxDynamic, changes what this does.
            Text = ConvertHelper.SafeConvert<string>(value);
        }


        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The text of the combo box.</returns>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Restricted)]
        public override object GetValue()
        {
            // Reads through the virtual Text, so subclasses that remap Text change the recorded
            // value too.
            return Text;
        }
    }
}
