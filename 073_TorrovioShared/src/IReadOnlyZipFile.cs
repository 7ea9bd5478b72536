/*
 * Contract for reading an opened archive: listing its entry names and reading an entry as an image
 * or as text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Torrovio.Shared
{
    public interface IReadOnlyZipFile : IDisposable
    {
        IEnumerable<string> GetFileNames();
        Image GetImage(string fileName);
        string GetText(string fileName);
    }
}
