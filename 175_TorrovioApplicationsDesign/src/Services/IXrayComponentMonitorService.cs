namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Watches the components of the designer and removes the Xray ghosts of removed controls and match rules
/// (started as a startup initialization).
/// </summary>
public interface IXrayComponentMonitorService
{
}
