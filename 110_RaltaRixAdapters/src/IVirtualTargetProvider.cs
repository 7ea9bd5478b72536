/*
 * A target provider that can also return a collection of virtual targets.
 */
using System.Collections;

namespace RaltaRix.Adapters
{
    public interface IVirtualTargetProvider : ITargetProvider
    {
        ICollection GetVirtualTargets();
    }
}
