/*
 * Contract for a debug UI that is given a breakpoint service and then asked to highlight the
 * active call stack.
 */
using RaltaRix.Automation.Debugging;

namespace RaltaRix.Design.Debugging;

public interface IDebugUIController {
    void Initialize(IBreakpointService breakpointService);

    void HighlightActiveCallStack();
}
