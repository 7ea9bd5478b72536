/*
 * Two-value enum for choosing the top or bottom edge; Top is 0.
 */
namespace RaltaRix.Dialogs
{
    public enum EtchEdge { Top, Bottom }
}
