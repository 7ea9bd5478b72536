/*
 * Implements IDirectoryService by forwarding every call, argument for argument, to one of two
 * backing services chosen on each call. Before Initialize runs, calls go to the IDirectoryService
 * obtained from IOriginalServiceProvider. After it runs, calls go to the IProjectDirectoryService
 * resolved from the DI provider, falling back again only if that resolution gave null. Out
 * parameters, such as the message from RenameDirectory and CopyDirectory, are filled by whichever
 * service handled the call. DeployRegistrationService registers this class as the container's
 * IDirectoryService and calls Initialize as its last step.
 */
using System.Collections.Generic;
using System.IO;
using Torrovio.Shared;
using Torrovio.Studio.Exports;

namespace Torrovio.Deploy
{
    public interface IDeployDirectoryService : IDirectoryService
    {
        void Initialize();
    }
    
    /// <summary>
    /// File services that delegate to Designer Studio project services when available and else to provided service.
    /// </summary>
    public class DeployDirectoryService : IDeployDirectoryService
    {
        private readonly IDIProvider mDiProvider;
        private readonly IDirectoryService mDirectoryService;
        /// <summary>
        /// Assigned by Initialize; calling Initialize again resolves the service afresh and
        /// replaces this value.
        /// </summary>
        private IProjectDirectoryService mProjectDirectoryService;

        /// <summary>
        /// The original service is resolved in the constructor, so DeployOriginalServiceProvider
        /// builds its separate container as soon as this class is first created, if it has not
        /// already done so.
        /// </summary>
        public DeployDirectoryService(IOriginalServiceProvider originalServiceProvider, IDIProvider diProvider)
        {
            mDiProvider = diProvider;
            mDirectoryService = originalServiceProvider.GetInstance<IDirectoryService>();
        }

        /// <summary>
        /// Should run only after IProjectDirectoryService has been registered in the DI provider's
        /// container; DeployRegistrationService does this once all its registrations are complete.
        /// </summary>
        public void Initialize()
        {
            mProjectDirectoryService = mDiProvider.GetInstance<IProjectDirectoryService>();
        }

        /// <summary>
        /// Evaluated on every call rather than cached, so calls made before Initialize use the
        /// original service and later calls switch over with no other change.
        /// </summary>
        private IDirectoryService GetService()
        {
            return mProjectDirectoryService ?? mDirectoryService;
        }

        public IEnumerable<string> GetFiles(string directory)
        {
            return GetService().GetFiles(directory);
        }

        public IEnumerable<string> GetFiles(string directory, bool recursive)
        {
            return GetService().GetFiles(directory, recursive);
        }

        public IEnumerable<string> GetFiles(string directory, string searchPattern, bool recursive)
        {
            return GetService().GetFiles(directory, searchPattern, recursive);
        }

        public bool CreateDirectory(string path)
        {
            return GetService().CreateDirectory(path);
        }

        public bool DeleteDirectory(string path)
        {
            return GetService().DeleteDirectory(path);
        }
        
        public bool DeleteDirectory(string path, bool recycle)
        {
            return GetService().DeleteDirectory(path, recycle);
        }

        public bool DeleteDirectory(string path, bool recycle, bool throwIfNotEmpty)
        {
            return GetService().DeleteDirectory(path, recycle, throwIfNotEmpty);
        }

        public bool DirectoryExists(string path)
        {
            return GetService().DirectoryExists(path);
        }

        public IEnumerable<string> GetDirectoriesInDirectory(string path)
        {
            return GetService().GetDirectoriesInDirectory(path);
        }

        public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern)
        {
            return GetService().GetDirectoriesInDirectory(path, searchPattern);
        }

        public IEnumerable<string> GetDirectoriesInDirectory(string path, string searchPattern, bool recursive)
        {
            return GetService().GetDirectoriesInDirectory(path, searchPattern, recursive);
        }

        public IEnumerable<string> GetFilesInDirectory(string path)
        {
            return GetService().GetFilesInDirectory(path);
        }

        public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern)
        {
            return GetService().GetFilesInDirectory(path, searchPattern);
        }

        /// <summary>
        /// SearchOption here is the System.IO type, so TopDirectoryOnly or AllDirectories is passed
        /// straight through to the chosen service.
        /// </summary>
        public IEnumerable<string> GetFilesInDirectory(string path, string searchPattern, SearchOption searchOption)
        {
            return GetService().GetFilesInDirectory(path, searchPattern, searchOption);
        }

        public string GetParentDirectory(string path)
        {
            return GetService().GetParentDirectory(path);
        }

        public bool MoveDirectory(string sourcePath, string destinationPath)
        {
            return GetService().MoveDirectory(sourcePath, destinationPath);
        }

        public bool RenameDirectory(string directoryPath, string newName, out string message)
        {
            return GetService().RenameDirectory(directoryPath, newName, out message);
        }

        public bool CopyDirectory(string sourcePath, string destinationPath, out string message)
        {
            return GetService().CopyDirectory(sourcePath, destinationPath, out message);
        }

        public bool CopyDirectory(string sourcePath, string destinationPath, bool overwriteDestination, out string message)
        {
            return GetService().CopyDirectory(sourcePath, destinationPath, overwriteDestination, out message);
        }
        public bool IsFileUnderDirectory(string filePath, string directory)
        {
            return GetService().IsFileUnderDirectory(filePath, directory);
        }
    }
}
