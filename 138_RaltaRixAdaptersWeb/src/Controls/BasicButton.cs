/*
 * Adapts an HTML button element to the WebControl model, reading and writing its name, value and
 * type through the element cast to HtmlButtonElement. Every accessor except FormElement calls
 * VerifyElement first; FormElement instead returns null when no button element is bound.
 * GetAllowedTargetType reports HtmlButtonElement as the element type this control targets.
 */
using RaltaRix;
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
    [ToolboxBitmap(typeof(BasicButton), "Button.bmp"), DesignerCategory("Code"), ToolboxItem(false)]
    public class BasicButton : WebControl, IFormControl
    {
        /// <summary>
        /// Passes isTemporary through to the WebControl constructor.
        /// </summary>
        public BasicButton(bool isTemporary)
            : base(isTemporary)
        {
        }

        public BasicButton()
        {
        }

        /// <summary>
        /// Gets the HtmlButtonElement associated with the WebControl.
        /// </summary>
        /// <value></value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Internal)]
        protected HtmlButtonElement ButtonElement
        {
            // The as-cast yields null, rather than throwing, when the bound element is missing or
            // is not an HtmlButtonElement.
            get { return Element as HtmlButtonElement; }
        }

        /// <summary>
        /// Gets the button type. This is a hint to the browser for how to interpret the button.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Protected)]
        public ButtonType Type
        {
            get
            {
                VerifyElement();

                // Read-only here: the type comes from the element and this control offers no
                // setter.
                return ButtonElement.Type;
            }
        }

        /// <summary>
        /// Gets or sets the name of this button.
        /// </summary>
        /// <value>The HTML name.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Protected)]
        public string HtmlName
        {
            get
            {
                VerifyElement();

                return ButtonElement.Name;
            }
            set
            {
                VerifyElement();

                // Writes the name straight to the element with no checking of the value.
                ButtonElement.Name = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the text for this control. This is the value of the button.
        /// </summary>
        /// <value></value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Public)]
        public override string Text
        {
            get
            {
                VerifyElement();
                // The button's text and the element's Value are the same data, so setting Text
                // changes the value attribute.
                return ButtonElement.Value;
            }
            set
            {
                VerifyElement();
                ButtonElement.Value = value;
            }
        }
        
        /// <summary>
        /// Gets the HtmlFormElement that this button is a member of.
        /// </summary>
        /// <value></value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Internal)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public HtmlFormElement FormElement
        {
            get
            {
                // Starts as null so a control with no button element yields null instead of an
                // exception.
                HtmlFormElement form = null;

                if (ButtonElement != null)
                {
                    form = ButtonElement.FormElement;
                }

                return form;
            }
        }

        /// <summary>
        /// Reports HtmlButtonElement as the only element type this control targets.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(HtmlButtonElement);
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
