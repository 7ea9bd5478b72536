/*
 * Gives JWLISTLIST windows their own target type, adding nothing to ListBox.
 */
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.JWalk.Targets
{
    public class JWListListTarget : ListBox
    {
    }
}
