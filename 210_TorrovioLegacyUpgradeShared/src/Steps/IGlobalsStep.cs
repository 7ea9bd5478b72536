namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// The upgrade step that adds the globals of the legacy project to the upgraded project.
    /// </summary>
    public interface IGlobalsStep : IBaseGlobalsStep
    {
    }
}
