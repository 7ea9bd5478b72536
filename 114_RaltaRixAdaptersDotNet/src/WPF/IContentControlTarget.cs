/*
 * Exposes a WPF content control's content as an array of strings.
 */
namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IContentControlTarget
    {
        string[] Content { get; }
    }
}
