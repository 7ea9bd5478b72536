/*
 * Wraps an HTML input element used as a text box and exposes its value, default value, display
 * size, length limit and read-only flag. It is also marked as a credential box through
 * ICredentialTextBox. Members call VerifyElement and then go through InputElement. The Text setter
 * and SetValue write the "value" property through
 * VirtualHtmlElementTarget.SetStringPropertyWithEvents, with event strings from GetHtmlEvents or
 * from fixed lists. A private flag backs InherentlySensitive, and reading that property can turn
 * the flag on when the input is a password field.
 */
using System;
using RaltaRix.ComponentModel;
using System.ComponentModel;
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Adapters.Controls;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// InputElement, Element, Adapter and VerifyElement all come from the HtmlEventInputControl base.
/// </summary>
[ToolboxBitmap(typeof(TextBox), "TextBox.bmp")]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class TextBox : HtmlEventInputControl, ICredentialTextBox
{
        #region Private Properties
        /// <summary>
        /// Contains the name of this class.
        /// </summary>
        private const string CLASS_NAME = "TextBox";

        /// <summary>
        /// Backs InherentlySensitive. It starts false and can become true either through the setter
        /// or when the getter sees a password input.
        /// </summary>
        private bool mInherentlySensitive = false;
        #endregion

        /// <summary>
        /// The allowed type is the general input interface, so the same control can wrap a password
        /// input; IsPassword and InherentlySensitive tell the cases apart by InputType.
        /// </summary>
        protected override System.Type GetAllowedTargetType()
        {
            return typeof(IHtmlInputElementTarget);
        }
        #region Public Properties

        /// <summary>
        /// Gets whether the textbox contains a password.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public bool IsPassword
        {
            get
            {
                VerifyElement();
                // True only for InputType.Password; every other input type reports false.
                return InputElement.InputType == InputType.Password;
            }
        }

        /// <summary>
        /// Gets/Sets the maximum number of characters that may be entered into this edit field.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public int MaxLength
        {
            get
            {
                VerifyElement();
                return InputElement.MaxLength;
            }
            set
            {
                VerifyElement();
                // No range check is made here, so the value reaches the input element unchanged,
                // including zero or negative numbers.
                InputElement.MaxLength = value;
            }
        }

        /// <summary>
        /// Gets/Sets whether this edit field can be changed by the user.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public bool ReadOnly
        {
            get
            {
                VerifyElement();
                return InputElement.ReadOnly;
            }
            set
            {
                VerifyElement();
                InputElement.ReadOnly = value;
            }
        }

        /// <summary>
        /// Gets/Sets the maximum number of characters that may be displayed on the screen.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public int InputSize
        {
            get
            {
                VerifyElement();
                return InputElement.InputSize;
            }
            set
            {
                VerifyElement();
                InputElement.InputSize = value;
            }
        }

        /// <summary>
        /// Gets/Sets the value of this text box when it is initially loaded.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.High)]
        public string DefaultText
        {
            get
            {
                VerifyElement();
                return InputElement.DefaultValue;
            }
            set
            {
                VerifyElement();
                InputElement.DefaultValue = value;
            }
        }

        /// <summary>
        /// Gets/sets the text value for the text box.
        /// </summary>
        [Sensitive]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        [SupportsHTMLEvents]
        public override string Text
        {
            get
            {
                VerifyElement();
                return InputElement.Value;
            }
            set
            {
                VerifyElement();
                // The as-cast yields null when Adapter is not an IWindowsAdapter, and reading
                // HTMLEventsEnabled then throws NullReferenceException.
                if ((Adapter as IWindowsAdapter).HTMLEventsEnabled)
                {
                    string events, event2Events;
                    // "TextBox.Set_Text" is passed to GetHtmlEvents, and both filled strings go
                    // unchanged to SetStringPropertyWithEvents; the cast throws
                    // InvalidCastException if Element is not a VirtualHtmlElementTarget.
                    GetHtmlEvents(out events, out event2Events, "TextBox.Set_Text");
                    ((VirtualHtmlElementTarget)Element).SetStringPropertyWithEvents("value", value, events, event2Events);
                }
                else
                {
                    // With events disabled the value is assigned directly and no event strings are
                    // built.
                    InputElement.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets whether the control has native sensitivity (such as a password)
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.High)]
        public override bool InherentlySensitive
        {
            get
            {
                // The null-conditional makes the comparison false when InputElement is null, so
                // this getter skips VerifyElement and returns the stored flag instead of throwing.
                if (InputElement?.InputType == InputType.Password)
                {
                    // The flag sticks once set. For example, after InherentlySensitive = false on
                    // a password box, the next read sets it back to true. It then stays true even
                    // if the input stops being a password, until the setter clears it.
                    mInherentlySensitive = true;
                    return mInherentlySensitive;
                }

                return mInherentlySensitive;
            }
            set
            {
                // Only stores the flag; on a password input a false value lasts just until the
                // next read.
                mInherentlySensitive = value;
            }
        }
        #endregion

        #region Public Methods         
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The control's value.</returns>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override object GetValue()
        {
            // Goes through the Text getter, so VerifyElement runs and the current value comes back
            // boxed as an object.
            return Text;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public override void SetValue(object value)
        {
            // Unlike the Text setter, this path ignores HTMLEventsEnabled and always writes with
            // the fixed event lists below.
            VerifyElement();

            var  eventList = new HtmlEvent2List { HtmlEvent2.focus, HtmlEvent2.focusin };     
            // focus and focusin form the first string and input, change, keyup, blur and focusout
            // the second. The value is converted with ConvertHelper.SafeConvert<string> before it
            // is written to "value".
            var event2List = new HtmlEvent2List { HtmlEvent2.input, HtmlEvent2.change, HtmlEvent2.keyup, HtmlEvent2.blur, HtmlEvent2.focusout };
            ((VirtualHtmlElementTarget)Element).SetStringPropertyWithEvents("value", ConvertHelper.SafeConvert<string>(value), eventList.ToFormattedString(), event2List.ToFormattedString());
        }

        #endregion

}
