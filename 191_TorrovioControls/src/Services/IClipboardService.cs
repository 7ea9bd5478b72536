/*
 * Wraps clipboard access for text and images: text is read and written with or without a
 * ClipboardTextFormat, and images are handled either as Image objects or through a file path.
 */
using Torrovio.Shared;
using System.Drawing;

namespace Torrovio.Controls.Services;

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

    void GetImage(string path);

    void SetImage(Image image);

    void SetImage(string path);
}
