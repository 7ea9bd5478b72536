using System;
using System.IO;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Opens or creates the stream behind one location.
    /// </summary>
    public interface IStreamProvider
    {
        Stream OpenStream();

        Stream CreateStream();
    }

    /// <summary>
    /// A stream provider over a file, given by its path or file URI.
    /// </summary>
    public interface IFileStreamProvider : IStreamProvider
    {
        void Initialize(string uri);
    }

    /// <summary>
    /// Implementation of <see cref="IFileStreamProvider"/>: reads and writes the file the URI names.
    /// </summary>
    [Service(typeof(IFileStreamProvider), ServiceType.Transient, SupportedContainers.All)]
    public class FileStreamProvider : IFileStreamProvider
    {
        private string mPath;

        /// <inheritdoc/>
        public void Initialize(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentNullException(nameof(uri));
            }

            mPath = Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.IsFile ? parsed.LocalPath : uri;
        }

        /// <inheritdoc/>
        public Stream OpenStream()
        {
            return File.OpenRead(Path);
        }

        /// <inheritdoc/>
        public Stream CreateStream()
        {
            return File.Create(Path);
        }

        private string Path => mPath ?? throw new InvalidOperationException("The stream provider has not been initialized.");
    }
}
