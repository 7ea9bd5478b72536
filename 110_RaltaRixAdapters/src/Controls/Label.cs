/*
 * Lets automation read and write a label's text. The allowed target type limits which targets the
 * adapter binds to, and the SetValue and GetValue pair maps an object to and from the Text
 * property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.ComponentModel;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// RaltaRix enhanced Label that extends the Label control.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.Label)), DesignerCategory("Code"), ToolboxItem(false)]
    public class Label : Control
    {
        /// <summary>
        /// Only targets implementing ILabelTarget are accepted for this adapter.
        /// </summary>
        protected override Type GetAllowedTargetType() => typeof(ILabelTarget);

        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);
        }


        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.InternalsVisible)]
        public override void SetValue(object value)
        {
            // A null value leaves the current text unchanged rather than clearing it.
            if (value == null)
                return;
            // The value is turned into a string first because Text only holds strings.
            String cs = ConvertHelper.SafeConvert<string>(value);
            this.Text = cs;
        }

        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.InternalsVisible)]
        public override object GetValue()
        {
            // Returns the Text property that SetValue writes.
            return Text;
        }
    }
}
