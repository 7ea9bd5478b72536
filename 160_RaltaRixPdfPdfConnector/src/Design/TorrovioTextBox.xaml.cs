/*
 * Defines a TextBox whose InputType limits what can be typed or pasted into it. A key is stopped
 * in the preview stage unless it is an editing or navigation key or fits the input type, and
 * pasted text is cancelled unless IsValidText accepts it. Under Default nothing is restricted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Basic Textbox that will restrict input based on given settings.
    /// </summary>
    public partial class TorrovioTextBox : TextBox
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TorrovioTextBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Indicate the restricted text that will be allowed in the box (IntOnly, NumOnly, etc)
        /// </summary>
        public TextInputType InputType
        {
            // A plain auto-property, so changing it affects only later keys and pastes, not text
            // already in the box.
            get;
            set;
        }

        /// <summary>
        /// Will test input restricitons to determine if the given text is valid.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool IsValidText(string text)
        {
            // The checks look only at which characters are present, not where they are; for
            // example "1-2" passes IntOnly. Default, and any type not listed, accepts everything.
            switch (InputType)
            {
                case TextInputType.PositiveIntOnly:
                    // PositiveIntOnly accepts only digits.
                    if (Regex.IsMatch(text, "[^0-9]"))
                        return false;
                    break;
                case TextInputType.IntOnly:
                    // IntOnly also accepts the minus sign.
                    if (Regex.IsMatch(text, @"[^0-9-]"))
                        return false;
                    break;
                case TextInputType.PositiveNumberOnly:
                    // Also accepts the decimal point.
                    if (Regex.IsMatch(text, @"[^0-9.]"))    //Number>=0
                        return false;
                    break;
                case TextInputType.NumberOnly:
                    if (Regex.IsMatch(text, @"[^0-9.-]"))
                        return false;
                    break;
                case TextInputType.IntListOnly:
                    // IntListOnly accepts digits, minus signs and commas, as in "1,3-5".
                    if (Regex.IsMatch(text, @"[^0-9-,]"))
                        return false;
                    break;
            }

            return true;
        }

        private void Restricted_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasting is only checked when a restriction is set.
            if (InputType == TextInputType.Default)
                return;

            // A paste with no string data, such as an image, is cancelled.
            if (e.DataObject.GetDataPresent(typeof(String)) == false)
            {
                e.CancelCommand();
                return;
            }

            // Empty pasted text is cancelled as well.
            string text = e.DataObject.GetData(typeof(string)) as string;

            if (String.IsNullOrEmpty(text))
            {
                e.CancelCommand();
                return;
            }

            // Pasted text is checked in full by IsValidText.
            if (this.IsValidText(text) == false)
            {
                e.CancelCommand();
            }
        }

        bool IsIntKey(Key key)
        {
            // Both the top-row digit keys and the numeric keypad digit keys count as digits.
            return ((int)key >= (int)Key.D0 && (int)key <= (int)Key.D9) ||
                    (((int)key >= (int)Key.NumPad0 && (int)key <= (int)Key.NumPad9));
        }

        private void Restricted_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (InputType == TextInputType.Default)
                return;

            // Editing and arrow keys always pass, so even a restricted box can still be edited and
            // left with Tab.
            if (e.Key == Key.Back
                || e.Key == Key.Delete
                || e.Key == Key.Tab
                || e.Key == Key.Left || e.Key == Key.Right
                || e.Key == Key.Up || e.Key == Key.Down)
                return; 	//Need to let some general keys pass, or we'll block basic functionality
            
            // Each type allows digits plus its own punctuation keys: OemMinus for a minus sign,
            // OemPeriod for a decimal point and OemComma for list separators.
            switch (InputType)
            {
                case TextInputType.PositiveIntOnly:
                    if (IsIntKey(e.Key))
                        return;
                    break;
                case TextInputType.IntOnly:
                    if (IsIntKey(e.Key) || e.Key == Key.OemMinus)   //OemMinus is the "Dash"
                        return;
                    break;
                case TextInputType.PositiveNumberOnly:
                    if (IsIntKey(e.Key) || e.Key == Key.OemPeriod)
                        return;
                    break;
                case TextInputType.NumberOnly:
                    if (IsIntKey(e.Key) || e.Key == Key.OemPeriod || e.Key == Key.OemMinus)
                        return;
                    break;
                case TextInputType.IntListOnly:
                    if (IsIntKey(e.Key) || e.Key == Key.OemComma || e.Key == Key.OemMinus)
                        return;
                    break;
                default:
                    break;
            }

            // Any other key is marked handled, which stops it before it reaches the text box.
            e.Handled = true;
        }
    }
}
