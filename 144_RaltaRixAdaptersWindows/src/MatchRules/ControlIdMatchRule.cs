using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules;

/// <summary>
/// Matches the control id a dialog template or the application gave the child window.
/// </summary>
[Description("Control Id Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class ControlIdMatchRule : WindowMatchRule
{
    private int mControlId;

    public int ControlId
    {
        get { return mControlId; }
        set { mControlId = value; }
    }

    public override void Initialize(IWindow window)
    {
        mControlId = window.ControlId;
    }

    public override bool IsMatch(IWindow window)
    {
        bool match = mControlId == window.ControlId;
        if (!match)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - ControlId: {2}, Target ControlId: {3}",
                GetType().Name, window, mControlId, window.ControlId));
        }
        return match;
    }
}
