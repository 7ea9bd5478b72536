/*
 * Serves as the base for rules that match VirtualControlContainer targets. The general ITarget
 * overloads cast the target and forward it to the typed abstract overloads. A target of any other
 * type, or null, never matches and is never initialized.
 */
using System.Drawing.Design;

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules
{
    public abstract class VirtualControlContainerMatchRule : MatchRule
    {
        public abstract void Initialize(VirtualControlContainer virtualControlContainer);
        public abstract bool IsMatch(VirtualControlContainer virtualControlContainer);
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            // The as cast yields null for a null or foreign target, which leaves isMatch false.
            VirtualControlContainer virtualControlContainer = target as VirtualControlContainer;
            if (virtualControlContainer != null)
            {
                isMatch = this.IsMatch(virtualControlContainer);
            }
            return isMatch;
        }
        public override void Initialize(IControl control, ITarget target)
        {
            VirtualControlContainer virtualControlContainer = target as VirtualControlContainer;
            if (virtualControlContainer != null)
            {
                this.Initialize(virtualControlContainer);
            }
        }
    }
}
