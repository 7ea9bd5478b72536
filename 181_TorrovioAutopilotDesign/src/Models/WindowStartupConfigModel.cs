namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// How a text adapter starts its emulator window (serialized into the adapter's startup configuration).
/// </summary>
public class WindowStartupConfigModel
{
    public bool Enabled { get; set; }

    public string ExePath { get; set; }

    public string Arguments { get; set; }
}
