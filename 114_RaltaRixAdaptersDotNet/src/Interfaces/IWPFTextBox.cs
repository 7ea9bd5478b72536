using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF text box or password box (or a vendor's text editor) of the remote application.
    /// </summary>
    public interface IWPFTextBox : IWPFFrameworkElement
    {
    }
}
