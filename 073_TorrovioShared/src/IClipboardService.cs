/*
 * Contract for clipboard access: text in a chosen ClipboardTextFormat, plus System.Drawing images.
 * Contains checks report what is currently present.
 */
using System.Drawing;

namespace Torrovio.Shared
{
    public interface IClipboardService
    {
        void Copy(string text);
        void Clear();

        bool ContainsText();
        string GetText();
        string GetText(ClipboardTextFormat format);

        void SetText(string text);
        void SetText(string text, ClipboardTextFormat format);

        bool ContainsImage();
        Image GetImage();

        void SetImage(Image image);
    }
	
	/// <summary>
	/// Text formats that a GetText or SetText call can ask for.
	/// </summary>
	public enum ClipboardTextFormat
	{
		Text,
		UnicodeText,
		Rtf,
		Html,
		CommaSeparatedValue
	}
}
