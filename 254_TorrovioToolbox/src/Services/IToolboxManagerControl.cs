namespace Torrovio.Toolbox.Services;

/// <summary>
/// A view the manage toolbox window shows as one of its pages (components, static members).
/// </summary>
public interface IToolboxManagerControl
{
}
