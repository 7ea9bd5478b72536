/*
 * Specializes the text input for password fields. IsPassword is fixed to true and PasswordChar to
 * '*', and both refuse assignment. The text and markup members are declared again only to hide
 * them from property browsers, and each delegates to the base unchanged. Because
 * HtmlInputTextElement.InherentlySensitive returns the virtual IsPassword, every instance of this
 * class reports itself as sensitive.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web
{
    public class HtmlInputPasswordElement : HtmlInputTextElement
    {
        #region properties
        #region unique properties
            /// <summary>
            /// Gets or sets a <see cref="Boolean"/> value indicating whether a password should be entered in the text control.
            /// </summary>
            /// <returns>
            /// true if this is a password style control; otherwise, false.
            /// </returns>
            /// <exception cref="InvalidOperationException">
            /// The method is not allowed.
            /// </exception>
            [ReadOnly(true)]
            public override bool IsPassword
            {
                // Overriding the virtual base member makes the inherited InherentlySensitive
                // return true for this class. The setter always throws.
                get { return true; }
                set { throw new InvalidOperationException(); }
            }
            /// <summary>
            /// Gets or sets the character used to mask characters of a password in a single-line TextBox control.
            /// </summary>
            /// <returns>
            /// The character used to mask characters of a password in a single-line TextBox control. If the value of this property is ASCII character 0, characters typed at run time are not masked. The default is character '*'.
            /// </returns>
            /// <remarks>
            /// This property has no effect on ITextBox implementations with the IsPassword property returns false.
            /// </remarks>
            /// <exception cref="InvalidOperationException">
            /// The method is not allowed.
            /// </exception>
            [ReadOnly(true)]
            public override char PasswordChar
            {
                get
                {
                    // A constant '*' that cannot be changed, because the setter always throws.
                    return '*';
                }
                set { throw new InvalidOperationException(); }
            }
            #endregion unique properties
            #region inherited properties
            /// <summary>
            /// The override only adds Browsable(false). Text still passes through to the base,
            /// which aliases Value and writes the native value attribute.
            /// </summary>
            [Browsable(false)]
            public override string Text
            {
                get { return base.Text; }
                set { base.Text = value; }
            }
            /// <summary>
            /// Same pattern as Text: base behavior, hidden from property browsers.
            /// </summary>
            [Browsable(false)]
            public override string Value
            {
                get
                {
                    return base.Value;
                }
                set
                {
                    base.Value = value;
                }
            }
            /// <summary>
            /// OuterHtml, InnerHtml and InnerText follow the same pattern, so their behavior is
            /// identical to HtmlInputTextElement's.
            /// </summary>
            [Browsable(false)]
            public override string OuterHtml
            {
                get
                {
                    return base.OuterHtml;
                }
                set
                {
                    base.OuterHtml = value;
                }
            }
            [Browsable(false)]
            public override string InnerHtml
            {
                get
                {
                    return base.InnerHtml;
                }
                set
                {
                    base.InnerHtml = value;
                }
            }
            [Browsable(false)]
            public override string InnerText
            {
                get
                {
                    return base.InnerText;
                }
                set
                {
                    base.InnerText = value;
                }
            }
            #endregion inherited properties
        #endregion properties
    }
}
