/*
 * Models a button made from an input element, reading its value, size and button kind from the
 * InputElement exposed by the Input base class. Each accessor calls VerifyElement before touching
 * the element, so an unbound control fails there rather than on the element.
 */
using RaltaRix;
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.Targets;


namespace RaltaRix.Adapters.Web.Controls
{
    /// <summary>
    /// Represents a button.
    /// </summary>
    [ToolboxBitmap(typeof(Button), "Button.bmp"), DesignerCategory("Code"), ToolboxItem(false)]
    
    public class Button : Input
    {
       
        public Button(bool isTemporary)
            : base(isTemporary)
        {
        }

        public Button()
        {
        }

        /// <summary>
        /// Gets the button type. This is a hint to the browser for how to interpret the button.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public ButtonType Type
        {
            get
            {
                VerifyElement();

                // Maps input types to button kinds: Submit gives ButtonType.Submit, Reset gives
                // ButtonType.Reset, and every other input type falls back to ButtonType.Button.
                return (InputElement.Type == InputType.Submit) ? ButtonType.Submit : (InputElement.Type == InputType.Reset) ? ButtonType.Reset : ButtonType.Button;
            }
        }

        /// <summary>
        /// Gets the size of this button.
        /// </summary>
        /// <value></value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public int Size
        {
            get
            {
                VerifyElement();
                // Size is passed straight to and from the element with no range check here.
                return InputElement.Size;
            }
            set
            {
                VerifyElement();
                InputElement.Size = value;
            }
        }

        /// <summary>
        /// Gets the 'text' of this button.
        /// </summary>
        /// <value></value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public override string Text
        {
            get
            {
                VerifyElement();
                // For an input button the shown text is its value, so Text reads and writes
                // InputElement.Value.
                return InputElement.Value;
            }
            set
            {
                VerifyElement();
                InputElement.Value = value;
            }
        }

        #region PB_OVERRIDE_METHODS
        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);
        }
        #endregion
    }
}
