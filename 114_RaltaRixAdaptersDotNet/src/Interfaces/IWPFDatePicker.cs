using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF date picker (or a vendor's date editor) of the remote application.
    /// </summary>
    public interface IWPFDatePicker : IWPFFrameworkElement
    {
    }
}
