/*
 * Shows a modal notice window through the static Show method. The private constructor means
 * callers go through Show, which fills the title, main and note text and blocks in ShowDialog
 * until the OK button closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// A simple message box for notifying about an issue or errors.
    /// </summary>
    public partial class TorrovioMessageBox : Window
    {
        //-------------------------------------
        #region Constructor(s)

        private TorrovioMessageBox()
        {
            InitializeComponent();
        }

        #endregion
        //-------------------------------------
        #region Shared methods

        public static void Show(string messageText, string titleText, string noteText)
        {
            // titleText goes to both the window caption and txtTitle, so the two always match.
            var messageBox = new TorrovioMessageBox
            {
                Title = titleText
            };

            messageBox.txtTitle.Text = titleText;
            messageBox.txtMain.Text = messageText;
            messageBox.txtNote.Text = noteText;
            messageBox.ShowDialog();
        }

        #endregion
        //-------------------------------------
        #region Event handler(s)

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Closing ends ShowDialog, which returns control to Show's caller.
            Close();
        }

        #endregion
    }
}
