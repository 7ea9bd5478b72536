using Torrovio.Autopilot.Design.Services;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// What the autopilot needs to create an adapter: its name, how far to open it once created, and whether to start interrogating.
/// </summary>
public abstract class CreateAdapterModel
{
    public string CreateName { get; set; }

    public AdapterInitMode InitMode { get; set; }

    public bool StartInterrogation { get; set; }
}
