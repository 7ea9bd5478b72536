/*
 * Two-value enum; ContentControl is zero and therefore the default.
 */
namespace Torrovio.Design.ViewModels
{
    public enum DesignerMode
    {
        ContentControl,
        TabControl
    }
}
