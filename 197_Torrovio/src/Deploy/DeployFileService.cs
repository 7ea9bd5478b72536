/*
 * Stands in as the container's IFileService during deployment, forwarding each file operation
 * either to the IFileService from IOriginalServiceProvider or to the IProjectFileService fetched
 * from the DI provider. The choice is made on every call: the project service once Initialize has
 * stored a non-null one, and the original service otherwise. ConsoleDeploymentService's calls to
 * FileExists, GetFileNameWithoutExtension, GetDirectoryName and CombinePaths arrive through this
 * class, so project-aware behaviour depends on Initialize having run. DeployRegistrationService
 * runs it at the end of its registration.
 */
using System.Collections.Generic;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deploy
{
    public interface IDeployFileService : IFileService
    {
        void Initialize();
    }

    /// <summary>
    /// File services that delegate to Designer Studio project services when available and else to provided service.
    /// </summary>
    public class DeployFileService : IDeployFileService
    {
        private readonly IDIProvider mDiProvider;
        private readonly IFileService mFileService;
        /// <summary>
        /// Filled only by Initialize and null until then.
        /// </summary>
        private IProjectFileService mProjectFileService;

        public DeployFileService(IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider)
        {
            mDiProvider = diProvider;
            // Asking the main container for IFileService would return this class itself, because
            // DeployRegistrationService replaced that registration; the fallback therefore comes
            // from the provider's own container.
            mFileService = originalServiceProvider.GetInstance<IFileService>();
        }

        public void Initialize()
        {
            // Resolved here rather than in the constructor because IProjectFileService is
            // registered after the IFileService replacement, and DeployRegistrationService calls
            // this only once every registration is done.
            mProjectFileService = mDiProvider.GetInstance<IProjectFileService>();
        }

        private IFileService GetService()
        {
            return mProjectFileService ?? mFileService;
        }

        public bool CopyFile(string sourcePath, string destinationPath, bool overwriteDestination)
        {
            return GetService().CopyFile(sourcePath, destinationPath, overwriteDestination);
        }

        public bool CopyFile(string sourcePath, string destinationPath)
        {
            return GetService().CopyFile(sourcePath, destinationPath);
        }

        /// <summary>
        /// The default of true applies only when the method is called through a DeployFileService
        /// reference; through IFileService, C# takes the interface's own default instead.
        /// </summary>
        public bool CreateFile(string filePath, bool overwriteDestination = true)
        {
            return GetService().CreateFile(filePath, overwriteDestination);
        }

        public bool DeleteFile(string filePath)
        {
            return GetService().DeleteFile(filePath);
        }

        public bool DeleteFile(string filePath, bool recycle)
        {
            return GetService().DeleteFile(filePath, recycle);
        }

        public bool FileExists(string filePath)
        {
            return GetService().FileExists(filePath);
        }

        public bool MoveFile(string sourcePath, string destinationPath)
        {
            return GetService().MoveFile(sourcePath, destinationPath);
        }

        public bool MoveFile(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            return GetService().MoveFile(sourcePath, destinationPath, overwriteDestination, out message);
        }

        /// <summary>
        /// The params array is handed on as the same array, so the paths reach the chosen service
        /// in the caller's order.
        /// </summary>
        public string CombinePaths(params string[] paths)
        {
            return GetService().CombinePaths(paths);
        }

        public string GetDirectoryName(string path)
        {
            return GetService().GetDirectoryName(path);
        }

        public string GetFileExtension(string path)
        {
            return GetService().GetFileExtension(path);
        }

        public string GetFileName(string filePath)
        {
            return GetService().GetFileName(filePath);
        }

        public string GetFileNameWithoutExtension(string filePath)
        {
            return GetService().GetFileNameWithoutExtension(filePath);
        }

        public string GetFullPath(string path)
        {
            return GetService().GetFullPath(path);
        }

        public string ReadAllText(string filePath)
        {
            return GetService().ReadAllText(filePath);
        }

        public IEnumerable<string> ReadLines(string filePath)
        {
            return GetService().ReadLines(filePath);
        }

        /// <summary>
        /// Returns nothing, so any failure can surface only as an exception thrown by the chosen
        /// service.
        /// </summary>
        public void WriteAllText(string filePath, string content)
        {
            GetService().WriteAllText(filePath, content);
        }

        public byte[] ReadAllBytes(string filePath)
        {
            return GetService().ReadAllBytes(filePath);
        }

        public void WriteAllBytes(string filePath, byte[] content)
        {
            GetService().WriteAllBytes(filePath, content);
        }

        public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, System.IO.SearchOption searchType)
        {
            return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType);
        }

        /// <summary>
        /// fileWildcards is forwarded as an array; when a caller passes no wildcards, C# supplies
        /// an empty array, not null.
        /// </summary>
        public string[] FindInFiles(string directoryPath, string containsText, bool ignoreCase, System.IO.SearchOption searchType, params string[] fileWildcards)
        {
            return GetService().FindInFiles(directoryPath, containsText, ignoreCase, searchType, fileWildcards);
        }

        public bool IsFileReadOnly(string filePath)
        {
            return GetService().IsFileReadOnly(filePath);
        }

        public void MakeWritable(string filePath)
        {
            GetService().MakeWritable(filePath);
        }

        public char[] GetInvalidPathChars()
        {
            return GetService().GetInvalidPathChars();
        }

        public char[] GetInvalidFileNameChars()
        {
            return GetService().GetInvalidFileNameChars();
        }
    }
}
