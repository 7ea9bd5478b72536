using Torrovio.Core;

namespace Torrovio.Design.Services;

/// <summary>
/// The file one designer opens, in that designer's container (the Studio's ContentProvider puts one there): its path, the file on
/// disk its component is read from; or, for a new file not yet on disk, no path and the file type whose loader makes it
/// (the studio plug-in's DesignerHostLoaderFactory).
/// </summary>
public class DesignerPathService : IDesignerPathService
{
    public void Initialize(string path)
    {
        Path = path;
    }

    public void Initialize(KnownFileType fileType)
    {
        FileType = fileType;
    }

    public string Path { get; private set; }

    public KnownFileType FileType { get; private set; }
}
