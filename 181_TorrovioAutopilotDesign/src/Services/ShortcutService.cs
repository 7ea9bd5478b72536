using System;
using System.IO;

using ShellLink;
using Torrovio.Autopilot.Design.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Reads what a Windows shortcut (.lnk) starts, or takes an executable as a shortcut of its own.
/// </summary>
[Service(typeof(IShortcutService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ShortcutService : IShortcutService
{
    public ShortcutInfo? GetShortcut(string lnkFilePath)
    {
        if (string.IsNullOrWhiteSpace(lnkFilePath))
        {
            throw new ArgumentNullException(nameof(lnkFilePath));
        }

        if (!File.Exists(lnkFilePath))
        {
            return null;
        }

        Shortcut shortcut = Shortcut.ReadFromFile(lnkFilePath);
        string? targetPath = shortcut.LinkTargetIDList?.Path;
        string? relativePath = shortcut.StringData?.RelativePath;
        if (string.IsNullOrWhiteSpace(targetPath) && !string.IsNullOrWhiteSpace(relativePath))
        {
            // the relative path is relative to the folder of the shortcut
            targetPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(lnkFilePath))!, relativePath));
        }

        return new ShortcutInfo
        {
            TargetPath = targetPath,
            WorkingDirectory = shortcut.StringData?.WorkingDir,
            Arguments = shortcut.StringData?.CommandLineArguments
        };
    }

    public ShortcutInfo? GetInMemoryShortcut(string exePath, string workingDirectory)
    {
        if (string.IsNullOrWhiteSpace(exePath))
        {
            throw new ArgumentNullException(nameof(exePath));
        }

        return new ShortcutInfo
        {
            TargetPath = exePath,
            WorkingDirectory = workingDirectory,
            Arguments = string.Empty
        };
    }
}
