using Torrovio.Exceptions;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Virtual.Design
{
    // This is the base class for all virtual objects
    public abstract class VirtualObjectDesigner : InterrogationTargetDesigner
    {
    }
}
