using System.Diagnostics;
using System.IO;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// The file version of an assembly or other file carrying version information; empty when the file is
    /// missing or carries none.
    /// </summary>
    [Service(typeof(IFileVersionService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class FileVersionService : IFileVersionService
    {
        public string GetVersion(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            return FileVersionInfo.GetVersionInfo(path).FileVersion ?? string.Empty;
        }
    }
}
