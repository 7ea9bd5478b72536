/*
 * Describes one file entry in a package manifest: its relative path, id, optional description and
 * context id, file type, and two flags that default to false.
 */
using System.ComponentModel;

namespace Torrovio.Deployment;

public class FileManifest {
    public string? File { get; set; }
    public string? Id { get; set; }
    public string? Description { get; set; }
    public string? ContextId { get; set; }
    public PackageFileType FileType { get; set; }

    [DefaultValue(false)]
    public bool IsStartupFile { get; set; }

    [DefaultValue(false)]
    public bool IsAsoEnabled { get; set; }
}
