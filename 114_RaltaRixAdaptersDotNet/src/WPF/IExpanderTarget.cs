/*
 * Exposes two separate settable flags, Expanded and Collapsed, for an expander target.
 */
namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IExpanderTarget
    {
       bool Expanded { get; set; }
       bool Collapsed { get; set; }
    }
}
