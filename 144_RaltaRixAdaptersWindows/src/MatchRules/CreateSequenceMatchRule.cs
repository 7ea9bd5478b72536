using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules;

/// <summary>
/// Matches the order in which the process created the window, among its windows.
/// </summary>
[Description("Create Sequence Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class CreateSequenceMatchRule : WindowMatchRule
{
    private int mCreateSequence = -1;

    public int CreateSequence
    {
        get { return mCreateSequence; }
        set { mCreateSequence = value; }
    }

    public override void Initialize(IWindow window)
    {
        mCreateSequence = window.CreateSequence;
    }

    public override bool IsMatch(IWindow window)
    {
        bool match = mCreateSequence == window.CreateSequence;
        if (!match)
        {
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - CreateSequence: {2}, Target CreateSequence: {3}",
                GetType().Name, window, mCreateSequence, window.CreateSequence));
        }
        return match;
    }
}
