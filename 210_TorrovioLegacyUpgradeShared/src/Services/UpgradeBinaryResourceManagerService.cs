/*
 * Reads image values from a binary resource file, recompresses each one as PNG, and collects them
 * base64-encoded in a ResourceModel that is then serialized to a text file. Calls must follow this
 * order: Initialize with the source file, then Add for each name (GetControlNames lists the
 * names), then SaveResources. Add, GetControlNames and SaveResources throw ApplicationException
 * until Initialize has run. The protected virtual members wrap each library call, so a subclass
 * can replace reading, listing and compression. Dispose releases the reader, clears the model and
 * resets Initialized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using Torrovio.Core.Shared.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using BinaryResourceManager = RaltaRix.Services.BinaryResourceManager;
using Image = System.Drawing.Image;
using TypeConverter = System.ComponentModel.TypeConverter;
using Descriptor = RaltaRix.ComponentModel.Descriptor;
using ImageHelper = RaltaRix.ImageHelper;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeBinaryResourceManagerService))]
    public class UpgradeBinaryResourceManagerService : IUpgradeBinaryResourceManagerService, IDisposable
    {
        private readonly IFileService mFileService;
        private readonly ISerializerService mSerializerService;
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Created only by Initialize and released by Dispose.
        /// </summary>
        private BinaryResourceManager mBinaryResourceManager;
        /// <summary>
        /// Entries build up across every Add call on this instance and are only cleared by Dispose.
        /// </summary>
        private ResourceModel mResourceModel = new ResourceModel();
        public UpgradeBinaryResourceManagerService(IFileService fileService, ISerializerService serializerService, IDIProvider diProvider)
        {
            mFileService = fileService;
            mSerializerService = serializerService;
            mDIProvider = diProvider;
        }

        public bool Initialized { get; private set; }

        public void Initialize(string resourceFileName)
        {
            if (string.IsNullOrWhiteSpace(resourceFileName))
            {
                throw new ArgumentNullException(nameof(resourceFileName));
            }

            // A further call replaces the reader but keeps any entries already added to
            // mResourceModel.
            mBinaryResourceManager = new BinaryResourceManager(mDIProvider, resourceFileName);
            Initialized = true;
        }

        public bool Add(string resourceName)
        {
            if (!Initialized)
                throw new ApplicationException();

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            var byteArray = ReadResourceValue(resourceName);
            // A missing or empty value gives false, and nothing is added.
            if (byteArray == null || byteArray.Length == 0)
            {
                return false;
            }

            // The converter registered for Image turns the raw bytes into an Image object.
            TypeConverter tr = Descriptor.GetConverter(typeof(Image));
            var screenShotImg = (Image)tr.ConvertFrom(byteArray);
            using (var ms = new MemoryStream())
            {
                // The stream belongs to this call only: CompressImage writes the PNG into it and
                // returns its bytes, and an empty result gives false.
                var data = CompressImage(screenShotImg, ms);
                if (data == null || data.Length == 0)
                {
                    return false;
                }

                // The value is stored as base64 text under the resource name, so the serialized
                // model stays text.
                mResourceModel.Add(resourceName, Convert.ToBase64String(data));
            }


            return true;
        }
        
        public IEnumerable<string> GetControlNames()
        {
            if (!Initialized)
                throw new ApplicationException();

            return GetResourceValueNames();
        }

        public bool SaveResources(string resourceFileName)
        {

            if (!Initialized)
                throw new ApplicationException();

            if (string.IsNullOrWhiteSpace(resourceFileName))
            {
                throw new ArgumentNullException(nameof(resourceFileName));
            }

            // Serializes every entry added so far. Whitespace or empty output gives false, and the
            // target file is not written.
            var serializedOutput = mSerializerService.Serialize(mResourceModel);
            if (string.IsNullOrWhiteSpace(serializedOutput))
            {
                return false;
            }

            //Write the entire control resource to Resource file
            mFileService.WriteAllText(resourceFileName, serializedOutput);
            return true;
        }

        [ExcludeFromCodeCoverage]
        protected virtual IEnumerable<string> GetResourceValueNames()
        {
            return mBinaryResourceManager.GetValueNames();
        }

        [ExcludeFromCodeCoverage]
        protected virtual byte[] ReadResourceValue(string resourceName)
        {
            return mBinaryResourceManager.ReadValue(resourceName);
        }

        [ExcludeFromCodeCoverage]
        protected virtual byte[] CompressImage(Image screenShotImg, MemoryStream ms)
        {
            ImageHelper.SaveCompressedPNGToStream(screenShotImg, ms);
            // ToArray copies the whole stream contents no matter where the stream position is, so
            // the position left by the PNG writer does not matter.
            return ms.ToArray();
        }

        public void Dispose()
        {
            // Fields are set to null after release, so repeated Dispose calls do nothing more.
            if (mBinaryResourceManager != null)
            {
                mBinaryResourceManager.Dispose();
                mBinaryResourceManager = null;
            }
            if (mResourceModel != null)
            {
                mResourceModel.Clear();
                mResourceModel = null;
            }
            Initialized = false;
        }
    }
}
