/*
 * Wraps an HTML text area element so automation code can read and change its value, name, default
 * text, size, wrapping and read-only state. Every member first calls VerifyElement and then reads
 * or writes the matching property on Element, viewed through the IHtmlTextAreaElementTarget
 * interface. Writing Text goes one of two ways. When the adapter has HTML events enabled, the
 * value is pushed through VirtualHtmlElementTarget.SetStringPropertyWithEvents together with event
 * strings from GetHtmlEvents. Otherwise it is assigned directly. GetValue and SetValue work on the
 * same value property, but SetValue always raises its own fixed set of events.
 */
using System;
using RaltaRix.ComponentModel;
using System.ComponentModel;
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls;

/// <summary>
/// Element, Adapter, VerifyElement and GetHtmlEvents, used throughout, all come from the
/// HtmlEventWebControl base.
/// </summary>
[ToolboxBitmap(typeof(TextArea), "TextArea.bmp")]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class TextArea : HtmlEventWebControl
{
        #region Private Properties/Methods

        /// <summary>
        /// Contains the name of this class.
        /// </summary>
        private const string CLASS_NAME = "TextArea";
        #endregion

        /// <summary>
        /// The casts in TextAreaElement and in the accessors below expect Element to implement the
        /// interface returned here.
        /// </summary>
        protected override System.Type GetAllowedTargetType()
        {
            return typeof(IHtmlTextAreaElementTarget);
        }

        #region Internal Methods

        /// <summary>
        /// Gets the underlying text area element.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected IHtmlTextAreaElementTarget TextAreaElement
        {
            // An as-cast, so the result is null rather than an exception when Element is not a
            // text area target.
            get { return Element as IHtmlTextAreaElementTarget; }
        }
        #endregion

        #region Public Properties/Methods

        /// <summary>
        /// Gets/Sets the name of the underlying HTML element.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public string HtmlName
        {
            get
            {
                // Each accessor in this class calls VerifyElement before touching TextAreaElement,
                // so no property reads or writes the target until that check has run.
                VerifyElement();
                return TextAreaElement.Name;
            }
            set
            {
                VerifyElement();
                // The name is written straight to the element, and no HTML events are raised,
                // unlike the Text setter.
                TextAreaElement.Name = value;
            }
        }

        /// <summary>
        /// Gets/sets the text value for the control.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        [SupportsHTMLEvents]
        public override string Text
        {
            get
            {
                VerifyElement();
                // Reads the element's current value, a separate property from DefaultText's
                // DefaultValue.
                return TextAreaElement.Value;
            }
            set
            {
                VerifyElement();
                // The as-cast yields null when Adapter is not an IWindowsAdapter, and reading
                // HTMLEventsEnabled then throws NullReferenceException, so this setter needs a
                // Windows adapter.
                if ((Adapter as IWindowsAdapter).HTMLEventsEnabled)
                {
                    string events, event2Events;
                    // The string "TextArea.Set_Text" is passed to GetHtmlEvents with the two out
                    // strings, which are handed unchanged to SetStringPropertyWithEvents for the
                    // "value" property; the direct cast throws InvalidCastException if Element is
                    // not a VirtualHtmlElementTarget.
                    GetHtmlEvents(out events, out event2Events, "TextArea.Set_Text");
                    ((VirtualHtmlElementTarget)Element).SetStringPropertyWithEvents("value", value, events, event2Events);
                }
                else
                {
                    // With events disabled only the property assignment happens, and no event
                    // strings are built.
                    TextAreaElement.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the default text of the underlying text area element.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.High)]
        public string DefaultText
        {
            get
            {
                VerifyElement();
                return TextAreaElement.DefaultValue;
            }
            set
            {
                VerifyElement();
                TextAreaElement.DefaultValue = value;
            }
        }

        /// <summary>
        /// Gets/sets text area read only state.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public bool ReadOnly
        {
            get
            {
                VerifyElement();
                return TextAreaElement.ReadOnly;
            }
            set
            {
                VerifyElement();
                // Only the element's flag changes; Text and SetValue in this class do not check
                // ReadOnly before writing.
                TextAreaElement.ReadOnly = value;
            }
        }

        /// <summary>
        /// Gets/sets text area columns.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public int Columns
        {
            get
            {
                VerifyElement();
                return TextAreaElement.Columns;
            }
            set
            {
                VerifyElement();
                // No range check is made here, so zero or negative counts reach the target as
                // given; Rows behaves the same way.
                TextAreaElement.Columns = value;
            }
        }

        /// <summary>
        /// Gets/Sets text area rows.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public int Rows
        {
            get
            {
                VerifyElement();
                return TextAreaElement.Rows;
            }
            set
            {
                VerifyElement();
                TextAreaElement.Rows = value;
            }
        }

        /// <summary>
        ///  Gets/sets if text in text area has carriage returns, meaning the text is wrapped.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.LowLevel)]
        public bool WrapText
        {
            get
            {
                VerifyElement();
                return TextAreaElement.Wrap;
            }
            set
            {
                VerifyElement();
                // Maps to the target's Wrap flag as a plain bool.
                TextAreaElement.Wrap = value;
            }
        }

        /// <summary>
        ///  Gets the form element that contains the text area.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IHtmlFormElementTarget FormElement
        {
            get
            {
                VerifyElement();
                // There is no setter, so the owning form can only be read through this control.
                return TextAreaElement.FormElement;
            }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The control's value.</returns>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override object GetValue()
        {
            // Goes through the Text getter, so VerifyElement runs and the element's current value
            // is returned boxed as an object.
            return Text;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value to set.</param>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void SetValue(object value)
        {
            // Unlike the Text setter, this path ignores HTMLEventsEnabled and always writes with
            // the fixed event lists built below.
            VerifyElement();

            // focus and focusin go in the first list, which takes the same argument position as
            // the events string in the Text setter.
            var  eventList = new HtmlEvent2List { HtmlEvent2.focus, HtmlEvent2.focusin };     
            // input, change, keyup, blur and focusout form the second list. Both lists become
            // strings through ToFormattedString. The value passes through
            // ConvertHelper.SafeConvert<string> before it is written to "value".
            var event2List = new HtmlEvent2List { HtmlEvent2.input, HtmlEvent2.change, HtmlEvent2.keyup, HtmlEvent2.blur, HtmlEvent2.focusout };
            ((VirtualHtmlElementTarget)Element).SetStringPropertyWithEvents("value", ConvertHelper.SafeConvert<string>(value), eventList.ToFormattedString(), event2List.ToFormattedString());
        }

        #endregion
}
