using System;
using System.Windows.Forms;

namespace Torrovio.Controls.Variables
{
    /// <summary>
    /// A rich text value: its RTF encoded text, and the plain text stripped of the RTF formatting.
    /// The conversions go through a Windows Forms RichTextBox, which reads and writes RTF.
    /// </summary>
    public class RichText
    {
        const string RTF_HEADER = @"{\rtf";

        public RichText(string rtf)
        {
            Rtf = IsRtf(rtf) ? rtf : ConvertToRtf(rtf);
        }

        public string Rtf { get; }

        public string Text => ConvertToString(Rtf);

        /// <summary>
        /// Whether the value is RTF encoded text (it opens with the RTF header).
        /// </summary>
        public static bool IsRtf(string value)
        {
            return value != null && value.TrimStart().StartsWith(RTF_HEADER, StringComparison.Ordinal);
        }

        /// <summary>
        /// The plain text of the RTF encoded value.
        /// </summary>
        public static string ConvertToString(string rtf)
        {
            if (string.IsNullOrEmpty(rtf))
                return rtf;

            using (var box = new RichTextBox())
            {
                box.Rtf = rtf;
                return box.Text;
            }
        }

        /// <summary>
        /// The RTF encoding of the plain text value.
        /// </summary>
        public static string ConvertToRtf(string value)
        {
            using (var box = new RichTextBox())
            {
                box.Text = value ?? string.Empty;
                return box.Rtf;
            }
        }

        public override string ToString()
        {
            return Rtf;
        }
    }
}
