namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// Creates a text (HLLAPI) adapter: the HLLAPI DLL and function, and how the emulator window is started.
/// </summary>
public class CreateTextAdapterModel : CreateAdapterModel
{
    public string DllPath { get; set; }

    public string HllApiFunctionName { get; set; }

    public WindowStartupConfigModel WindowStartupConfig { get; set; }
}
