/*
 * Contract for building an archive from text and image entries, which are written out by Save.
 */
using System;
using System.Drawing;

namespace Torrovio.Shared
{
    public interface IZipFile : IDisposable
    {
        void AddTextFile(string fileName, string content);
        void AddImageFile(string fileName, Image image);
        void Save();
    }
}
