/*
 * Lets a caller read and write an up-down control's value as a double.
 */
namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IDoubleUpDownTarget
    {
        double ValueAsDouble { get; set; }
    }
}
