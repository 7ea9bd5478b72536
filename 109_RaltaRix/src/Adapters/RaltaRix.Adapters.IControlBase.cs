/*
 * Common view of a control: a settable timeout, its owning design component and the object it
 * wraps.
 */
using RaltaRix.Design;

namespace RaltaRix.Adapters;

public interface IControlBase
{
    int Timeout
    {
        get;
        set;
    }

    IDesignComponent DesignComponent
    {
        get;
    }

    object TargetObject
    {
        get;
    }
}
