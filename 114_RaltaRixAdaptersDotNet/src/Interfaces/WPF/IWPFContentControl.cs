using RaltaRix.Adapters.DotNet.Interfaces;

namespace RaltaRix.Adapters.DotNet.Interfaces.WPF
{
    /// <summary>
    /// A WPF content control of the remote application.
    /// </summary>
    public interface IWPFContentControl : IWPFFrameworkElement
    {
    }
}
