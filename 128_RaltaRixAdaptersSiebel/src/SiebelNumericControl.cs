/*
 * Numeric Siebel field. It writes doubles as text, formatted with the field's Format when one is
 * set. It reads the text back as a double and tolerates a trailing percent sign. Popup show and
 * hide go through the attached element after checking it is present.
 */
using System;
using RaltaRix.Adapters.Design.Editors;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{
    public class SiebelNumericControl : SiebelControl
    {
        /// <summary>
        /// Sets a numeric value with no format.
        /// </summary>
        [MemberAlias("Siebel.SetValue")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void SetValue(double value)
        {
            string format = this.Format;
            // A null or whitespace-only Format uses the default ToString. For example, 1.5 with
            // Format "0.00" becomes "1.50".
            if (format == null || format.Trim() == "")
                this.Text = value.ToString();
            else
                this.SetValue(value, format);
        }


        /// <summary>
        /// Sets a numeric value with specified format.
        /// </summary>
        [MemberAlias("Siebel.SetValue")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public void SetValue(double value, string format)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            // No format provider is passed, so the current culture's separators apply.
            this.Text = value.ToString(format);
        }

        /// <summary>
        /// Gets the numeric value from the textbox
        /// </summary>
        [MemberAlias("Siebel.GetValue")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool GetValue(out double value)
        {
            //Test for nullness.  Leave value=0.
            if (!this.IsNull)
            {
                // A trailing percent sign is dropped without scaling, so "12.5%" reads as 12.5,
                // not 0.125.
                string strValue = this.Text.Trim();
                if(strValue.EndsWith("%"))
                   strValue = strValue.Substring(0, strValue.Length-1)	;
                // NumberStyles.Any accepts currency symbols, thousands separators and parentheses,
                // and the null provider means the current culture. When parsing fails, TryParse
                // returns false and sets value to 0.
                return double.TryParse(strValue, System.Globalization.NumberStyles.Any, null, out value);               
            }
            // A null field reports 0 and false, the same as unparsable text.
            value = 0.0;
            return false;
        }		

        /// <summary>
        /// Opens up the popup
        /// </summary>
        [MemberAlias("Siebel.ShowPopup")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void ShowPopup()
        {
            VerifyElement();
            SiebelControlElement.ShowPopup();
        }

        /// <summary>
        /// Closes the popup.
        /// </summary>
        [MemberAlias("Siebel.HidePopup")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void HidePopup()
        {
            VerifyElement();
            SiebelControlElement.HidePopup();
        }
    }
}
