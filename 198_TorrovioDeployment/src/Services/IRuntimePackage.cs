/*
 * Contract for reading a loaded package: its name, URI and manifest, plus text, bytes or a stream
 * looked up by relative path or by manifest file Id. The Try methods report a missing file by
 * returning false.
 */
using System;
using System.IO;

namespace Torrovio.Deployment.Services
{
    public interface IRuntimePackage : IDisposable
    {
        string Name { get; }

        string Uri { get; }

        PackageManifest GetManifest(bool throwIfNotFound = true);

        bool TryGetTextContent(string relativePath, out string data);

        bool TryGetTextContentById(string fileId, out string data);

        string GetTextContentById(string fileId);

        bool TryGetBinaryContent(string relativePath, out byte[] data);

        bool TryGetBinaryContentById(string fileId, out byte[] data);

        bool TryGetStream(string relativePath, out Stream stream);

        bool TryGetStreamById(string fileId, out Stream stream);
    }
}
