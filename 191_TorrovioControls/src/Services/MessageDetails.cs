/*
 * Holds everything needed to render one message box, and MessageDetailsConverter turns it into a
 * JSON string and back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Container class which has all the details necessary to render a MessageBox
    /// </summary>
    [TypeConverter(typeof(MessageDetailsConverter))]
    public class MessageDetails
    {
        public string Code { get; set; }
        public string Caption { get; set; }
        public string Message { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxDefaultButton DefaultButton { get; set; }
        public MessageBoxIcon Icon { get; set; }

        /// <summary>
        /// Leaves Code unset, which lets the converter build details with an empty code that the
        /// other constructors would reject.
        /// </summary>
        public MessageDetails() { }

        public MessageDetails(string code)
            : this(code, string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1, MessageBoxIcon.Information) { }

        public MessageDetails(string code, string caption, string message, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton, MessageBoxIcon icon)
        {
            // Empty codes are rejected as well as null ones, and both are reported as
            // ArgumentNullException.
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));

            this.Code = code;
            this.Caption = caption;
            this.Message = message;
            this.Buttons = buttons;
            this.DefaultButton = defaultButton;
            this.Icon = icon;
        }
    }
}
