namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// What a shortcut (or an executable taken as one) starts: target, working folder and arguments.
/// </summary>
public class ShortcutInfo
{
    public string TargetPath { get; set; }

    public string WorkingDirectory { get; set; }

    public string Arguments { get; set; }
}
