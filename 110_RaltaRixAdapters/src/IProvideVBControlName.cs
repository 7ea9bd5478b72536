/*
 * Exposes a VBControlName string for a control.
 */
namespace RaltaRix.Adapters
{
    public interface IProvideVBControlName
    {
        string VBControlName { get; }
    }
}
