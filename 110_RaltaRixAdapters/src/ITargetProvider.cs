/*
 * Returns the targets for a control; one overload also reports a GetTargetsWarning through an out
 * parameter.
 */
using System.Collections;

namespace RaltaRix.Adapters
{
    public interface ITargetProvider
    {
        ICollection GetTargets(IControl control);
        ICollection GetTargets(IControl control, out GetTargetsWarning warning);
    }
}
