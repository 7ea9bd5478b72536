namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Watches script changes; it starts through <see cref="IStartupInitialization"/>.
    /// </summary>
    public interface IScriptChangeMonitor
    {
    }
}
