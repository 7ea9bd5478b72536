using System;

namespace RaltaRix.Adapters
{
    [Flags]
    public enum IdleChange
    {
        None = 0x0,
        HierarchyChanged = 0x1,
        VisibilityChanged = 0x2,
        ActivationChanged = 0x4,
        TextChanged = 0x8,
        Other = 0x10
    }
}
