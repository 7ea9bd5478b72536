/*
 * Models a check box built on an input element, exposing its checked state, default checked state
 * and value through the InputElement from the Input base class. Check and Uncheck write only when
 * the state must change, and SetValue and GetValue map the checked state to and from a plain
 * object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls
{
    /// <summary>
    /// Represents a check box.
    /// </summary>
    [ToolboxBitmap(typeof(CheckBox), "CheckBox.bmp"), DesignerCategory("Code"), ToolboxItem(false)]
    public class CheckBox : Input
    {
        public CheckBox(bool isTemporary)
            : base(isTemporary)
        {
        }

        public CheckBox()
        {
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Protected)]
        public bool DefaultChecked
        {
            get
            {
                VerifyElement();
                // DefaultChecked is the element's initial state, kept apart from the live Checked
                // state.
                return InputElement.DefaultChecked;
            }
            set
            {
                VerifyElement();
                InputElement.DefaultChecked = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)] [Torrovio.RaltaRix.Sensitive]
        public string Value
        {
            get
            {
                VerifyElement();
                // Value is the element's value attribute and does not change when the box is
                // checked or unchecked.
                return InputElement.Value;
            }
            set
            {
                VerifyElement();
                InputElement.Value = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public bool Checked
        {
            get
            {
                VerifyElement();
                return InputElement.Checked;
            }
            set
            {
                VerifyElement();
                InputElement.Checked = value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void Uncheck()
        {
            VerifyElement();
            // Writing only when currently checked means an already unchecked box is left untouched
            // and no write reaches the element.
            if (InputElement.Checked)
            {
                InputElement.Checked = false;
            }
        }

        #region PB_OVERRIDE_METHODS
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void Check()
        {
            VerifyElement();
            // Mirrors Uncheck: a box that is already checked gets no write.
            if (!InputElement.Checked)
            {
                InputElement.Checked = true;
            }
        }

        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void SetValue(object value)
        {
            // The incoming object is converted with SafeConvert<bool> and then applied through
            // Checked, so the same VerifyElement check runs.
            Checked = RaltaRix.ComponentModel.ConvertHelper.SafeConvert<bool>(value);
        }

        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override object GetValue()
        {
            // Returns the checked state boxed as a bool, the counterpart of SetValue.
            return Checked;
        }
        #endregion
    }
}
