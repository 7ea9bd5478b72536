/*
 * Per-file options for PackageCreator.AddFile: a required uri, startup and IsAsoEnabled flags, and
 * optional in-memory text used instead of reading the file when Virtual is set.
 */
using System.Diagnostics;

namespace Torrovio.Deployment.Services;

[DebuggerDisplay("{Uri,nq}")]
public class PackageCreatorFileInfo {
    public PackageCreatorFileInfo(string uri) {
        if (string.IsNullOrEmpty(uri)) {
            throw new ArgumentNullException(nameof(uri));
        }

        Uri = uri;
    }

    public string Uri { get; }
    public bool Virtual { get; set; }
    public string VirtualContents { get; set; }
    public bool IsStartupFile { get; set; }
    public bool IsAsoEnabled { get; set; }
}
