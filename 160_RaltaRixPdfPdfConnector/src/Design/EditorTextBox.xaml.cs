/*
 * WPF user control that wraps a TorrovioTextBox in a border, with an error line and optional
 * up/down buttons. It passes text, input type and wrapping through to the inner box. Its border
 * switches to a focus brush on focus and back on blur. The buttons step a numeric value by one and
 * raise UpDownButtonClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Interaction logic for EditorTextBox.xaml
    /// </summary>
    public partial class EditorTextBox : UserControl
    {
        public event EventHandler<RoutedEventArgs> UpDownButtonClicked;

        private Brush mInitialBrush;
        private Brush mFocusBrush;

        public EditorTextBox()
        {
            InitializeComponent();

            // The original brush is captured before any focus change so that LostFocus can restore
            // it.
            mInitialBrush = borderMain.BorderBrush;
            // FindResource throws if the key is missing, and if the resource is not a Brush, "as"
            // leaves the field null.
            mFocusBrush = (this.FindResource("TorrovioBlueBrush") as Brush);
        }

        /// <summary>
        /// Collapsed removes the button panel from layout rather than leaving empty space.
        /// </summary>
        public bool ShowUpDownButtons
        { get { return pnlButtons.Visibility == Visibility.Visible; } set { pnlButtons.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed; } }

        public TextInputType InputType
        { get { return txtMain.InputType; } set { txtMain.InputType = value; } }

        public string Text
        { get { return txtMain.Text; } set { txtMain.Text = value; } }

        public TextWrapping TextWrapping
        { get { return txtMain.TextWrapping; } set { txtMain.TextWrapping = value; } }

        public string ErrorMsg
        {
            get
            {
                return lblError.Text;
            }
            set
            {
                lblError.Text = value;
                // Blank or whitespace text hides the error panel but is still stored in the label.
                if (string.IsNullOrWhiteSpace(value))
                {
                    pnlError.Visibility = Visibility.Collapsed;
                }
                else
                {
                    pnlError.Visibility = Visibility.Visible;
                }
            }
        }

        public TorrovioTextBox TextBox => txtMain;

        public void Clear()
        {
            TextBox.Text = string.Empty;
            ErrorMsg = string.Empty;
        }

        //UI Event Handlers
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            borderMain.BorderBrush = mFocusBrush;
        }

        private void UserControl_LostFocus(object sender, RoutedEventArgs e)
        {
            borderMain.BorderBrush = mInitialBrush;
        }

        private void btnIncrement_Click(object sender, RoutedEventArgs e)
        {
            double number;
            // Text that does not parse, such as an empty box, ends the click and does not raise
            // the event.
            if (!double.TryParse(Text, out number)) return;

            string newtext = (number + 1).ToString();
            // For example, "4" becomes "5". If the inner box rejects the new text, it stays
            // unchanged, but the event is still raised.
            if (txtMain.IsValidText(newtext)) Text = newtext;

            UpDownButtonClicked?.Invoke(sender, e);
        }

        private void btnDecrement_Click(object sender, RoutedEventArgs e)
        {
            double number;
            if (!double.TryParse(Text, out number)) return;

            string newtext = (number - 1).ToString();
            if (txtMain.IsValidText(newtext)) Text = newtext;

            UpDownButtonClicked?.Invoke(sender, e);
        }
    }
}
