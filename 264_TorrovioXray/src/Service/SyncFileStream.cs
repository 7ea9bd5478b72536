/*
 * Opens a FileStream, but when the path names an xrayDb.gz file it first takes a system-wide named
 * mutex built from the file name, so users of the same database take turns. The mutex is held
 * until Dispose, so the caller must dispose this object once done with the stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Torrovio.Xray.Service
{
    public class SyncFileStream : IDisposable
    {
        private Mutex mMutex;
        private readonly string mPath;
        private readonly FileMode mMode;
        private readonly FileAccess mAccess;
        private readonly FileShare mShare;
        private readonly bool mHasAccessAndShare;

        public SyncFileStream(string path, FileMode mode)
        {
            mPath = path;
            mMode = mode;
            mHasAccessAndShare = false;
        }
        public SyncFileStream(string path, FileMode mode, FileAccess access, FileShare share) : this(path, mode)
        {
            mAccess = access;
            mShare = share;
            mHasAccessAndShare = true;
        }

        public FileStream FileStream
        {
            get
            {
                try
                {

                    string xrayGuid = GetXrayGuid(mPath);
                    if (!string.IsNullOrEmpty(xrayGuid))
                    {
                        // The Global\ prefix puts the mutex in the machine-wide namespace, visible
                        // across sessions; WaitOne blocks with no timeout.
                        mMutex = new Mutex(false, @"Global\" + "Xray_Database_" + xrayGuid);
                        mMutex.WaitOne();
                    }

                    return mHasAccessAndShare ? new FileStream(mPath, mMode, mAccess, mShare) : new FileStream(mPath, mMode);
                }
                catch
                {
                    // If opening the file fails, the mutex already taken is released, so the
                    // failure does not leave the database locked.
                    mMutex?.ReleaseMutex();
                    mMutex = null;
                    throw;
                }
            }
        }

        public void Dispose()
        {
            // ReleaseMutex must run on the thread that called WaitOne, so call Dispose on the
            // thread that read FileStream.
            mMutex?.ReleaseMutex();
            mMutex = null;
        }

        private string GetXrayGuid(string path)
        {
            if (path.Contains(@"xrayDb.gz"))
            {
                // Takes the text after the last backslash, up to its first dot; for example,
                // C:\db\abc.xrayDb.gz gives abc.
                return path.Split('\\').Last().Split('.').First();
            }
            return null;
        }
    }
}
