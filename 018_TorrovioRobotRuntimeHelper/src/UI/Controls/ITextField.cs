/*
 * Lets code read or write a field's text and attach any tag object.
 */
namespace Torrovio.RobotRuntimeHelper.UI.Controls
{
    public interface ITextField
    {
        public string Text { get; set; }
        public object? Tag { get; set; }
    }
}
