namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Watches the components of the designer: removes the match states of a removed component and
    /// passes renamed match states on to the match state change service (started as a startup initialization).
    /// </summary>
    public interface IMatchStateMonitorService
    {
    }
}
