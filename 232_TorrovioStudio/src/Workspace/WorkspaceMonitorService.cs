using System.IO;
using System.Threading;
using Torrovio.Core.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Watches the folder of the open workspace and all folders below it, and reports each file created, changed
    /// or deleted there (a rename as the old name deleted and the new one created). Suspending nests: changes are
    /// reported again once every suspend has been resumed; those that arrive meanwhile are dropped.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceMonitorService : IWorkspaceMonitorService
    {
        private readonly object mLock = new object();
        private FileSystemWatcher mWatcher;
        private int mSuspendCount;

        public event WorkspaceChangeEventHandler WorkspaceFileChanged;

        public void BeginMonitoring(string workspaceDirectory)
        {
            lock (mLock)
            {
                EndMonitoring();

                mWatcher = new FileSystemWatcher(workspaceDirectory) { IncludeSubdirectories = true };
                mWatcher.Created += (s, e) => Raise(FileChangeType.Created, e.FullPath);
                mWatcher.Changed += (s, e) => Raise(FileChangeType.Changed, e.FullPath);
                mWatcher.Deleted += (s, e) => Raise(FileChangeType.Deleted, e.FullPath);
                mWatcher.Renamed += (s, e) =>
                {
                    Raise(FileChangeType.Deleted, e.OldFullPath);
                    Raise(FileChangeType.Created, e.FullPath);
                };
                mWatcher.EnableRaisingEvents = true;
            }
        }

        public void EndMonitoring()
        {
            lock (mLock)
            {
                if (mWatcher != null)
                {
                    mWatcher.EnableRaisingEvents = false;
                    mWatcher.Dispose();
                    mWatcher = null;
                }
            }
        }

        public void SuspendMonitoring()
        {
            Interlocked.Increment(ref mSuspendCount);
        }

        public void ResumeMonitoring()
        {
            if (Interlocked.Decrement(ref mSuspendCount) < 0)
            {
                Interlocked.Exchange(ref mSuspendCount, 0);
            }
        }

        private void Raise(FileChangeType type, string path)
        {
            if (Volatile.Read(ref mSuspendCount) == 0)
            {
                WorkspaceFileChanged?.Invoke(this, new WorkspaceChangeEventArgs(type, path));
            }
        }
    }
}
