namespace Torrovio.Design.Services;

/// <summary>
/// Applies the web request settings of the configuration at startup.
/// </summary>
public interface IWebRequestConfigInitializer
{
}
