/*
 * Exposes an IResourceManager through the IDesignComponentResources interface, supporting only
 * binary resources. Reads go straight to the manager, while adds and removes write through to it
 * and raise ResourceChanged with the resource name; Save forwards to the manager. Images are first
 * encoded as PNG, preferring the compressed encoder and falling back to the plain one, and are
 * then stored through the byte-array path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
    public class DesignComponentResourcesBridge : global::RaltaRix.Design.IDesignComponentResources
    {
        private readonly IResourceManager mResourceManager;
        private readonly ILogger mLogger;

        public DesignComponentResourcesBridge(IResourceManager resourceManager, ILogger logger)
        {
            if (resourceManager == null)
            {
                throw new ArgumentNullException(nameof(resourceManager));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            this.mResourceManager = resourceManager;
            this.mLogger = logger;
        }

        #region IDesignComponentResources members
        public byte[] this[string resourceName]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(resourceName))
                {
                    throw new ArgumentNullException(nameof(resourceName));
                }

                // Returns whatever the manager holds for the name; no event is raised on reads.
                return this.mResourceManager.GetBinary(resourceName);
            }
        }

        public event EventHandler FileChanged;

        public event global::RaltaRix.Design.ResourceChangedEventHandler ResourceChanged;

        public bool Add(string resourceName, object value)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Anything other than a byte array is rejected, including an Image passed with the
            // static type object, because only the Image overload encodes images.
            if (!(value is byte[]))
            {
                throw new ArgumentException("Only binary/byte[] resources supported at this time", nameof(value));
            }

            var binaryResource = value as byte[];
            this.mResourceManager.AddBinary(resourceName, binaryResource);

            // Raised only after AddBinary returns without throwing; the method then always reports
            // true.
            this.ResourceChanged?.Invoke(this, new global::RaltaRix.Design.ResourceChangedEventArgs(resourceName));

            return true;
        }

        public bool Add(string resourceName, Image image)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            using (MemoryStream memory = new MemoryStream()) // NOSONAR
            {
                try
                {
                    // Any failure of the compressed encoder is logged, and the image is then
                    // written with the standard PNG encoder into the same stream.
                    global::RaltaRix.ImageHelper.SaveCompressedPNGToStream(image, memory);
                }
                catch (Exception ex)
                {
                   this.mLogger.LogError<DesignComponentResourcesBridge>(StudioLoggerConsts.DESIGNER, ex, "Unable to compress.  Using uncompressed image.");
                   image.Save(memory, ImageFormat.Png);
                }

                // The byte array binds to the object overload, so validation, storage and the
                // ResourceChanged event all happen there, once per image.
                return Add(resourceName, memory.ToArray());
            }
        }

        [ExcludeFromCodeCoverage]
        public void Clear()
        {
            // Not implemented
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            //// Nothing to dispose
        }

        public bool Remove(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            // ResourceChanged is raised only when the manager reports a deletion; a false result
            // from the manager is returned without an event.
            var result = this.mResourceManager.Delete(resourceName);
            if (result)
            {
                this.ResourceChanged?.Invoke(this, new global::RaltaRix.Design.ResourceChangedEventArgs(resourceName));
            }

            return result;
        }

        public void Save()
        {
            // Persisting is left entirely to the manager; Add and Remove never call Save
            // themselves.
            this.mResourceManager.Save();
        }
        #endregion
    }
}
