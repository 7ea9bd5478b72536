/*
 * Immutable record that pairs a ComponentIdentity with a package file path and type; the
 * constructor rejects a null, empty or whitespace path.
 */
using RaltaRix.Design;

namespace Torrovio.Deployment;

public class PackageFileInfo {
    public ComponentIdentity Id { get; }
    public string Path { get; }
    public PackageFileType FileType { get; }

    public PackageFileInfo(ComponentIdentity id, string path, PackageFileType fileType) {
        if (string.IsNullOrWhiteSpace(path)) {
            throw new ArgumentNullException(nameof(path));
        }

        Id = id;
        Path = path;
        FileType = fileType;
    }
}
