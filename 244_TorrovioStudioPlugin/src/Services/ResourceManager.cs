/*
 * Keeps one resource file in sync between disk and an in-memory model held by the resource helper.
 * Every add, delete, clear or get first calls LoadResources, which reads the file text once and
 * hands it to the helper. Changes are written straight away only when auto-save is on; otherwise
 * they wait for Save or a matching designer save. Initialize sets the path that loading reads
 * from, so it comes before any resource call. Workspace events keep the path current, and Dispose
 * unsubscribes from them.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.Services
{
    // @f Service that assists with managed resource commands
    [Service(typeof(IWorkspaceResourceManager), ServiceType.Transient, SupportedContainers.Designer | SupportedContainers.Studio)]
    public class ResourceManager : IResourceManager, IWorkspaceResourceManager, IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose nulls both index services after unsubscribing.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService;
        private IDesignerIndexService mDesignerIndexService;
        private readonly IFileService mFileService;
        private readonly ISerializerService mSerializerService;
        private readonly IResourceHelper mResourceHelper;

        /// <summary>
        /// Set by Initialize, replaced when the workspace renames the file, and cleared to null
        /// when the workspace closes.
        /// </summary>
        private string mFileName;
        private bool mAutoSave;

        private readonly object mLock = new object();
        /// <summary>
        /// True once the helper holds the file's content; reset on workspace close so the next
        /// access reads the file again.
        /// </summary>
        private bool mLoaded;

        public ResourceManager(IWorkspaceIndexService workspaceIndexService, IDesignerIndexService designerIndexService, IFileService fileService, ISerializerService serializerService, IResourceHelper resourceHelper)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mDesignerIndexService = designerIndexService;
            mFileService = fileService;
            mSerializerService = serializerService;
            mResourceHelper = resourceHelper;

            // These subscriptions hold this instance to the services until Dispose removes them.
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            mDesignerIndexService.DesignerSaved += DesignerIndexService_DesignerSaved;
        }

        // @f Gets the file name for the managed resource file
        public string Path => mFileName;

        // @f Gets a flag indicating whether the managed resource file is automatically saved
        public bool AutoSave => mAutoSave;

        // @f Initialize internal state with opened model
        public void Initialize(string uri, bool autoSave)
        {
            // Only the path and flag are stored here; nothing is read until the first resource
            // call.
            if (string.IsNullOrEmpty(uri))
                throw new ArgumentNullException(nameof(uri));

            mFileName = uri;
            mAutoSave = autoSave;
        }

        // @f Append a new resource to the managed resource file
        public void Add(string resourceName, string resourceValue)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            // Loading happens before taking the lock; the edit and the save then run together
            // under the lock so another caller cannot change the model mid-write.
            LoadResources();

            lock (mLock)
            {
                mResourceHelper.Add(resourceName, resourceValue);
                // Writes only when AutoSave is on; otherwise the change stays in memory.
                SaveResources(AutoSave);
            }
        }

        // @f Append a new binary resource to the managed resource file
        public void AddBinary(string resourceName, byte[] resourceValue)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                mResourceHelper.Add(resourceName, resourceValue);
                SaveResources(AutoSave);
            }
        }

        // @f Append a new object resource to the managed resource file
        public void AddObject(string resourceName, object resourceValue)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                mResourceHelper.Add(resourceName, resourceValue);
                SaveResources(AutoSave);
            }
        }

        // @f Delete an existing resource from the managed resource file
        public bool Delete(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                // When the helper reports no such resource, the method returns false and no save
                // happens.
                if (!mResourceHelper.Delete(resourceName))
                    return false;

                SaveResources(AutoSave);
            }

            return true;
        }

        // @f Delete all existing resources from the managed resource file
        public void Clear()
        {
            LoadResources();

            lock (mLock)
            {
                // After clearing, the model has zero resources, so an auto-save deletes the file
                // instead of writing an empty one.
                mResourceHelper.Clear();
                SaveResources(AutoSave);
            }
        }

        // @f Get an existing resource from the managed resource file
        public string Get(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                // Same lookup as the generic overload, fixed to string.
                return mResourceHelper.Get<string>(resourceName);
            }
        }

        // @f Get an existing resource from the managed resource file
        public T Get<T>(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                return mResourceHelper.Get<T>(resourceName);
            }
        }

        // @f Get an existing binary resource from the managed resource file
        public byte[] GetBinary(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                return mResourceHelper.Get<byte[]>(resourceName);
            }
        }

        // @f Get an existing object resource from the managed resource file
        public object GetObject(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));

            LoadResources();

            lock (mLock)
            {
                // Untyped lookup, returning whatever object the helper stores under the name.
                return mResourceHelper.Get(resourceName);
            }
        }

        // @f Manually save the managed resource file
        public void Save()
        {
            // Forces a write whatever AutoSave says, but still does nothing if the resources were
            // never loaded.
            SaveResources(true);
        }

        /// <summary>
        /// Each reference is nulled after unsubscribing, so a second call skips both blocks.
        /// </summary>
        public void Dispose()
        {
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
                mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
                mWorkspaceIndexService = null;
            }

            if (mDesignerIndexService != null)
            {
                mDesignerIndexService.DesignerSaved -= DesignerIndexService_DesignerSaved;
                mDesignerIndexService = null;
            }
        }

        /// <summary>
        /// Double-checked load: the first check avoids the lock once loaded, and the second stops
        /// two threads from both reading and initializing the helper.
        /// </summary>
        private void LoadResources()
        {
            if (mLoaded)
                return;

            lock (mLock)
            {
                if (mLoaded)
                    return;

                var content = mFileService.ReadAllText(Path);
                mResourceHelper.Initialize(content);
                mLoaded = true;
            }
        }

        private void SaveResources(bool save)
        {
            // Skipping when nothing was loaded keeps an unread, empty model from deleting or
            // overwriting the file on disk.
            if (!mLoaded || !save)
                return;

            // An empty model removes the file rather than leaving an empty one behind.
            if (mResourceHelper.Model.Resources.Count == 0)
            {
                if (mFileService.FileExists(Path))
                    mFileService.DeleteFile(Path);
            }
            else
            {
                var content = mSerializerService.Serialize(mResourceHelper.Model);
                mFileService.WriteAllText(Path, content);
            }
        }

        private bool IsMatchingFile(string path)
        {
            // Case-insensitive match when the paths are equal or Path starts with the given path;
            // for example, Path "a/b/strings.res" matches both "a/b/strings.res" and "a/b".
            return (Path != null) && !string.IsNullOrEmpty(path) && (Path.Equals(path, StringComparison.OrdinalIgnoreCase) || Path.StartsWith(path, StringComparison.OrdinalIgnoreCase));
        }

        private void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            // After this, Path is null until Initialize runs again, and the next resource call
            // reloads from it.
            mFileName = null;
            mLoaded = false;
        }

        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            // Only an exact, case-insensitive match on the old path moves this manager to the new
            // name.
            if (e.OldPath.Equals(mFileName, StringComparison.OrdinalIgnoreCase))
                mFileName = e.NewPath;
        }

        private void DesignerIndexService_DesignerSaved(object sender, FileInformationEventArgs e)
        {
            // A missing FileInfo gives a null path, which IsMatchingFile rejects.
            if (IsMatchingFile(e.FileInfo?.Path))
                SaveResources(true);
        }
    }
}
