namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Marks a component whose members come from a script; reflection over it resolves
    /// the script's compiled type instead of the component's own type.
    /// </summary>
    public interface IScriptComponent
    {
    }
}
