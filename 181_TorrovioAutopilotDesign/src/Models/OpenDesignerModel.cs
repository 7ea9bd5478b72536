using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// An open designer as the autopilot lists it: its shown name and its file (null for the project itself).
/// </summary>
public class OpenDesignerModel
{
    public OpenDesignerModel(string displayName, FileInformation fileInfo)
    {
        DisplayName = displayName;
        FileInfo = fileInfo;
    }

    public string DisplayName { get; }

    public FileInformation FileInfo { get; }
}
