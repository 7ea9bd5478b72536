using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF rich text box (or a vendor's rich text editor) of the remote application.
    /// </summary>
    public interface IWPFRichTextBox : IWPFFrameworkElement, IVirtualRichTextBox
    {
    }
}
