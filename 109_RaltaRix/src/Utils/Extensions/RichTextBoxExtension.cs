using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for rich text boxes.
    /// </summary>
    public static class RichTextBoxExtension
    {
        /// <summary>
        /// Appends the text in the given colour; the colour of later text is the box's own again.
        /// </summary>
        public static void AppendText(this RichTextBox box, string text, Color color)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;
            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }
    }
}
