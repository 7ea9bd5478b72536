using System;
using System.IO;
using System.Linq;

namespace Torrovio.Tests
{
    /// <summary>
    /// A machine-wide file (the installer's, in the common application data folder: CommonConfig.xml and the like) as a
    /// test needs it: written whatever stood there, and what stood there (or that nothing did) put back on Dispose, so
    /// no test rests on another having run first, or on what a run that died left.
    /// </summary>
    internal sealed class MachineFile : IDisposable
    {
        private readonly string mPath;
        private readonly byte[] mFound;
        private readonly string mMadeFolder;

        public MachineFile(string path, string content)
        {
            mPath = path;
            mFound = File.Exists(path) ? File.ReadAllBytes(path) : null;
            for (string folder = Path.GetDirectoryName(path); !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
                mMadeFolder = folder;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>The machine's CommonConfig.xml (Mono's common application data folder is /usr/share, fixed).</summary>
        public static MachineFile CommonConfig(string content) => new MachineFile(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrera", "CommonConfig.xml"), content);

        public void Dispose()
        {
            if (mFound != null)
                File.WriteAllBytes(mPath, mFound);
            else if (File.Exists(mPath))
                File.Delete(mPath);
            // the folder made for it goes too, unless another test's file stands in it meanwhile
            if (mMadeFolder != null && Directory.Exists(mMadeFolder) && !Directory.EnumerateFiles(mMadeFolder, "*", SearchOption.AllDirectories).Any())
                Directory.Delete(mMadeFolder, true);
        }
    }
}
