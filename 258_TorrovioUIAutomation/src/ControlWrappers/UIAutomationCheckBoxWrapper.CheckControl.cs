using UIAutomationClient;
using RaltaRix.Virtual.Interfaces;

namespace Torrovio.UIAutomation.ControlWrappers
{
    // The IVirtualCheckControl members the check box wrapper's first piece does not hold.
    partial class UIAutomationCheckBoxWrapper
    {
        // A check box checks itself when clicked when UI Automation lets it be toggled.
        public bool GetAutoCheck(ref ObjectUri o)
        {
            return NativeElement.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId) is IUIAutomationTogglePattern;
        }

        // UI Automation does not tell whether a check box allows a third state; only a three-state one can be indeterminate.
        public bool GetThreeState(ref ObjectUri o)
        {
            return NativeElement.GetToggleState() == ToggleState.ToggleState_Indeterminate;
        }
    }
}
