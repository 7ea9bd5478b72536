/*
 * Exposes the name, short name and image source shown for one navigation entry.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
    public interface INavButtonInfo
    {
        string Name { get; }
        string ShortName { get; }
        string ImageSource { get; }
    }
}
