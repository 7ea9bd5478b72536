/*
 * Presents a text input as a text-box target. IsPassword and PasswordChar are virtual so a
 * subclass can fix them to other values; here they report false and a space, and both setters
 * throw. InherentlySensitive follows IsPassword. Text length, append and clear work on InnerText,
 * and the IBasicControlTarget sizes forward to the native Height and Width.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web
{
    public class HtmlInputTextElement : HtmlInputElement, ITextBoxTarget
    {
        #region properties
            #region unique properties
            [Browsable(false)]
            public virtual bool IsPassword
            {
                get
                {
                    return false;
                }
                set
                {
                    throw new InvalidOperationException();
                }
            }
            [Browsable(false)]
            public virtual char PasswordChar
            {
                get
                {
                    // A space is returned as the mask character, and the setter always throws.
                    return ' ';
                }
                set
                {
                    throw new InvalidOperationException();
                }
            }
            #endregion unique properties
            #region ITextBoxTarget members
            /// <summary>
            /// Gets the length of the text contained in the element, in characters.
            /// </summary>
            /// <returns>
            /// An integer greater than or equal to 0.
            /// </returns>
            public int TextLength
            {
                get
                {
                    // Counts the characters of InnerText, not of Value, which is what Text
                    // aliases. A null InnerText counts as 0.
                    if (InnerText == null)
                        return 0;
                    return InnerText.Length;
                }
            }
            /// <summary>
            /// Adds the specified text to the end of the current text of the control.
            /// </summary>
            /// <param name="text">
            /// String to add the current text.
            /// </param>
            public void AppendText(string text)
            {
                // Reads InnerText, concatenates and assigns the result back. A null argument
                // leaves the text unchanged.
                InnerText += text;
            }
            /// <summary>
            /// Removes all inner text from the control.
            /// </summary>
            public void Clear()
            {
                // Writes an empty string rather than null, so TextLength reads 0 afterwards
                // whenever InnerText returns what was written.
                InnerText = "";
            }
            #endregion ITextBoxTarget members
            #region ISensitiveControl
            /// <summary>
            /// Indicates whether this control is inherently sensitive regardless of any other properties that are supported.
            /// </summary>
            [Browsable(false)]
            public bool InherentlySensitive
            { get { return IsPassword; } }
            #endregion ISensitiveControl
            #region IBasicControlTarget members
                #region Size
                /// <summary>
                /// Explicit size members forward to the native height and width inherited from
                /// HtmlInputElement.
                /// </summary>
                int IBasicControlTarget.Height
                {
                    get { return Height; }
                    set { Height = value; }
                }
                int IBasicControlTarget.Width
                {
                    get { return Width; }
                    set { Width = value; }
                }
                #endregion Size
            #endregion IBasicControlTarget members
        #endregion properties
	}
}
