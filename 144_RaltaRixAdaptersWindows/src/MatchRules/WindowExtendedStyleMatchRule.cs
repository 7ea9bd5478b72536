using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules;
/// <summary>
/// Matches only when both the style and the extended style equal the stored values exactly.
/// </summary>
[Description("Window Extended Style Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class WindowExtendedStyleMatchRule : WindowMatchRule
{
    // Members.
    private int mStyle;
    private int mExStyle;

    public int Style
    {
        // Return the member value.
        get { return mStyle; }

        // Set the member value
        set { mStyle = value; }
    }

    public int ExtendedStyle
    {
        // Return the member value.
        get { return mExStyle; }

        // Set the member value
        set { mExStyle = value; }
    }

    /// <summary>
    /// Copies both values from the sample window, so that window matches the rule right after
    /// initialization.
    /// </summary>
    public override void Initialize(IWindow window)
    {
        mStyle = window.Style;
        mExStyle = window.ExtendedStyle;
    }

    /// <summary> Check to see if IWindow matches this match rule. </summary>
    public override bool IsMatch(IWindow window)
    {   
        // A difference in any single flag of either value is enough to fail.
        bool match = Style == window.Style && ExtendedStyle == window.ExtendedStyle;
        if (!match)
        {
            // Traced only on failure. The rule's values are listed first and the target window's
            // values after them.
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - WindowStyle: {2} WindowExtendedStyle: {3}, Target WindowStyle: {4} Target WindowExtendedStyle: {5}", 
                GetType().Name, window, Style, ExtendedStyle, window.Style, window.ExtendedStyle));
        }

        return match;
    }
}
