using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces
{
    /// <summary>
    /// A WPF combo box (or a vendor's combo editor) of the remote application.
    /// </summary>
    public interface IWPFComboBox : IWPFItemsControl
    {
    }
}
