namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// A designer's view; the controls in it are read-only while it is.
    /// </summary>
    public interface IDesignView
    {
        bool IsReadOnly { get; }
    }
}
