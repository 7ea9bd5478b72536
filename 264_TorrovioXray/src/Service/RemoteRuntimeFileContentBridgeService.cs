using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Services;
using Torrovio.Deployment;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;

namespace Torrovio.Xray.Service
{
    /// <summary>
    /// The Xray content of the package the robot runtime runs, read from the runtime (used by the
    /// framework brokers and the web messaging host, when no package path is given to them). Each file is asked of
    /// the runtime's response window by an <see cref="AdapterRequestMessage"/> naming its path (the text, the bytes
    /// of a compressed file, or the package manifest), answered with the shared memory holding it. Like
    /// <see cref="RuntimeFileContentBridgeService"/> the package is read only: writes do nothing.
    /// </summary>
    public class RemoteRuntimeFileContentBridgeService : IProjectXrayContentBridgeService
    {
        private readonly Func<IntPtr> mResponseWindow;
        private PackageManifest mManifest;

        /// <summary>Reads from the runtime whose response window is given.</summary>
        public RemoteRuntimeFileContentBridgeService(IntPtr responseWindowHandle)
        {
            mResponseWindow = () => responseWindowHandle;
        }

        /// <summary>Reads from the runtime service last registered with the provider (the browser synchronization).</summary>
        public RemoteRuntimeFileContentBridgeService(IResponseWindowHandleProvider responseWindowHandleProvider)
        {
            if (responseWindowHandleProvider == null)
            {
                throw new ArgumentNullException(nameof(responseWindowHandleProvider));
            }
            mResponseWindow = responseWindowHandleProvider.GetActiveRegisteredService;
        }

        public string GetContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            return RequestText(AdapterRequestMessage.RequestType.AdapterPackageTextData, GetFullPath(relativePath));
        }

        public void SetContent(string relativePath, string content)
        {
            // Do Nothing
        }

        public void CopyContent(string relativePathSource, string relativePathDest, bool overwrite = true)
        {
            // Do Nothing
        }

        public void DeleteContent(string relativePath)
        {
            // Do Nothing
        }

        public bool RelativeFileExists(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            string filePath = GetFullPath(relativePath);
            return GetFiles().Any(f => f == filePath);
        }

        public bool RelativePathExists(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            string filePath = GetFullPath(relativePath);
            return GetFiles().Any(f => f.StartsWith(filePath + "/"));
        }

        public void CreateRelativePath(string relativePath)
        {
            // Do Nothing
        }

        public IList<string> GetContentFileNames(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }
            string filePath = GetFullPath(relativePath);
            return GetFiles().Where(f => f.StartsWith(filePath + "/")).ToList();
        }

        public string GetImportTADFileName(string originalTadFileName, string importTadFileName)
        {
            if (string.IsNullOrEmpty(originalTadFileName))
            {
                throw new ArgumentNullException(nameof(originalTadFileName));
            }
            if (string.IsNullOrEmpty(importTadFileName))
            {
                throw new ArgumentNullException(nameof(importTadFileName));
            }

            string tadFileName = GetFullPath(importTadFileName);
            if (RelativeFileExists(tadFileName))
            {
                return tadFileName;
            }

            string path = Path.GetDirectoryName(originalTadFileName);
            if (!string.IsNullOrEmpty(path))
            {
                tadFileName = GetFullPath(Path.Combine(path, importTadFileName));
                if (RelativeFileExists(tadFileName))
                {
                    return tadFileName;
                }
            }
            return null;
        }

        public string GetTADContent(string tadFileName)
        {
            if (string.IsNullOrEmpty(tadFileName))
            {
                throw new ArgumentNullException(nameof(tadFileName));
            }
            return GetContent(tadFileName);
        }

        public string GetCompressedContent(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentNullException(nameof(relativePath));
            }

            string filePath = GetFullPath(relativePath);
            if (!RelativeFileExists(filePath))
            {
                return string.Empty;
            }

            IntPtr handle = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.AdapterPackageBinaryData, filePath, mResponseWindow());
            if (handle == IntPtr.Zero)
            {
                return string.Empty;
            }

            using (var memory = new SharedMemory(handle, true))
            using (var stream = new MemoryStream(memory.ReadBytes()))
            {
                return ProjectXrayContentBridgeServiceUtil.DecompressFromStream(stream);
            }
        }

        public void SetCompressedContent(string relativePath, string content)
        {
            // Do Nothing
        }

        private IEnumerable<string> GetFiles()
        {
            if (mManifest == null)
            {
                string json = RequestText(AdapterRequestMessage.RequestType.AdapterPackageManifestData, PackageManifest.FileName);
                mManifest = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<PackageManifest>(json);
            }
            return mManifest == null ? Enumerable.Empty<string>() : mManifest.Files.Select(f => f.File ?? string.Empty);
        }

        private string RequestText(AdapterRequestMessage.RequestType request, string filePath)
        {
            IntPtr handle = AdapterMessageHelper.SendAdapterRequest(request, filePath, mResponseWindow());
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            using (var memory = new SharedMemory(handle, true))
            {
                return memory.ReadStringUnicode();
            }
        }

        private static string GetFullPath(string relativePath)
        {
            return relativePath.Replace('\\', '/');
        }
    }
}
