/*
 * Wraps the Windows Forms message box behind IDialogService. The shorter Show overloads and
 * ShowError fill in default caption, buttons and icon and forward to the four-argument Show. That
 * overload maps the enums to MessageBox values and reduces the pressed button to a bool.
 */
using Torrovio.ProductLoader.Contracts;
using System.Windows.Forms;

namespace Torrovio.ProductLoader.Services
{
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Uses the caption "Information", a single OK button and the information icon.
        /// </summary>
        public bool Show(string text)
        {
            return Show(text, "Information", DialogButtons.OK, DialogIcon.Information);
        }

        public bool Show(string text, string caption)
        {
            return Show(text, caption, DialogButtons.OK, DialogIcon.Information);
        }

        public bool Show(string text, string caption, DialogButtons buttons)
        {
            return Show(text, caption, buttons, DialogIcon.Information);
        }

        /// <summary>
        /// Returns true when the user pressed OK or Yes; No and Cancel return false.
        /// </summary>
        public bool Show(string text, string caption, DialogButtons buttons, DialogIcon icon)
        {
            MessageBoxButtons buttonsType;
            // Any DialogButtons value other than OKCancel and YesNo, including OK itself, falls
            // back to a single OK button.
            switch (buttons)
            {
                case DialogButtons.OKCancel:
                    buttonsType = MessageBoxButtons.OKCancel;
                    break;
                case DialogButtons.YesNo:
                    buttonsType = MessageBoxButtons.YesNo;
                    break;
                default:
                    buttonsType = MessageBoxButtons.OK;
                    break;
            }

            MessageBoxIcon iconType;
            // DialogIcon.Error maps to Hand, the stop-sign icon. Information and any unlisted
            // value fall to Asterisk, which Windows shows as the information icon.
            switch (icon)
            {
                case DialogIcon.Question:
                    iconType = MessageBoxIcon.Question;
                    break;
                case DialogIcon.Exclamation:
                    iconType = MessageBoxIcon.Exclamation;
                    break;
                case DialogIcon.Error:
                    iconType = MessageBoxIcon.Hand;
                    break;
                default:
                    iconType = MessageBoxIcon.Asterisk;
                    break;
            }

            var result = MessageBox.Show(text, caption, buttonsType, iconType);

            return result == DialogResult.OK || result == DialogResult.Yes;
        }

        /// <summary>
        /// Errors always use the caption "Error", one OK button and the Hand icon, so the result
        /// only tells whether OK came back.
        /// </summary>
        public bool ShowError(string text)
        {
            return Show(text, "Error", DialogButtons.OK, DialogIcon.Error);
        }
    }
}
