using System;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.RaltaRix;

namespace Torrovio.Shared.System.Services
{
    /// <summary>
    /// The system clipboard (asked on the UI thread). Copied text stays on the clipboard once the application exits;
    /// text is set and read in the format asked for (plain text where none is named).
    /// </summary>
    [Service(typeof(IClipboardService), ServiceType.Singleton, SupportedContainers.All)]
    public class ClipboardService : IClipboardService
    {
        public void Copy(string text)
        {
            Clipboard.SetDataObject(text ?? throw new ArgumentNullException(nameof(text)), true);
        }

        public void Clear() => Clipboard.Clear();

        public bool ContainsText() => Clipboard.ContainsText();

        public string GetText() => Clipboard.GetText();

        public string GetText(ClipboardTextFormat format) => Clipboard.GetText(ToTextDataFormat(format));

        public void SetText(string text) => Clipboard.SetText(text);

        public void SetText(string text, ClipboardTextFormat format) => Clipboard.SetText(text, ToTextDataFormat(format));

        public bool ContainsImage() => Clipboard.ContainsImage();

        public Image GetImage() => Clipboard.GetImage();

        public void SetImage(Image image) => Clipboard.SetImage(image);

        // the two enums name the same formats
        private static TextDataFormat ToTextDataFormat(ClipboardTextFormat format)
        {
            return (TextDataFormat)Enum.Parse(typeof(TextDataFormat), format.ToString());
        }
    }
}
