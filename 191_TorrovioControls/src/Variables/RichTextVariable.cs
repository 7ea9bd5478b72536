/*
 * Keeps a RichText object in a connectable variable and exposes its RTF and plain-text forms. Rtf
 * and Text read the stored object under mValueLock and return null when nothing is stored.
 * TextLength, ConvertToString and Equals build on those two properties. IsRtf and ConvertToRtf
 * ignore the stored value and pass their argument to static RichText helpers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(RichTextVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("RichText"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class RichTextVariable : BaseVariable<RichText>
    {
        /// <summary>
        /// Gets the RTF encoded text of the contents property.  In technical terms
        /// the RTF encoded text is this object's toString().
        /// </summary>
        /// <returns>The rich text stored is an rft formatted string format.</returns>
        [
        Description("Rtf encoded text."),
        Encryption
        ]
        public string Rtf
        {
            get
            {
                lock (mValueLock)
                {
                    // The null-conditional returns null for an empty variable instead of throwing.
                    return mValue?.Rtf;
                }
            }
        }

        /// <summary>
        /// Gets the plain text w/o rft formatting.
        /// </summary>
        /// <returns>The text stripped of the RTF formatting.</returns>
        [
        Description("Plain text w/o rtf formatting."),
        Encryption
        ]
        public string Text
        {
            get
            {
                lock (mValueLock)
                {
                    return mValue?.Text;
                }
            }
        }

        /// <summary>
        /// Gets the text length.
        /// </summary>
        /// <returns></returns>
        [
        Description("Text length."),
        Encryption
        ]
        public int TextLength
        {
            get
            {
                // Goes through Text, which takes the lock itself, and turns a null text into 0.
                return this.Text?.Length ?? 0;
            }
        }

        /// <summary>
        /// Determines if the specified value is rtf.
        /// </summary>
        /// <param name="value"></param>
        public bool IsRtf(string value)
        {
            // Null or empty input throws ArgumentNullException before RichText.IsRtf is reached.
            // ConvertToRtf applies the same check.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            return RichText.IsRtf(value);
        }

        /// <summary>
        /// Converts the contained Rtf back to a string.
        /// </summary>
        /// <returns></returns>
        public string ConvertToString()
        {
            // Works on the stored value's Rtf, which is null when the variable holds nothing.
            return RichText.ConvertToString(this.Rtf);
        }

        /// <summary>
        /// Converts the specified value to Rtf.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns></returns>
        public string ConvertToRtf(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            return RichText.ConvertToRtf(value);
        }

        /// <summary>
        /// Compare the value of the variable to the specified RichText object.
        /// </summary>
        /// <param name="richText">The candidate string value.</param>
        public bool Equals(RichText richText)
        {
            if (richText == null)
            {
                throw new ArgumentNullException("richText");
            }

            // Compares the stored Rtf with richText.ToString() using ordinal string equality. An
            // empty variable gives false instead of throwing.
            return Rtf?.Equals(richText.ToString()) ?? false;
        }
    }
}
