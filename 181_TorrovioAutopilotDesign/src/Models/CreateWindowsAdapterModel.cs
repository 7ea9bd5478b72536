namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// Creates a Windows adapter: the program to start (and, for a launcher such as a Java batch file, the process it
/// really starts), its working folder, start mode and whether child processes are hooked.
/// </summary>
public class CreateWindowsAdapterModel : CreateAdapterModel
{
    public string Path { get; set; }

    public string TargetPath { get; set; }

    public string WorkingDirectory { get; set; }

    public string StartMode { get; set; }

    public bool HookChildProcesses { get; set; }
}
