namespace RaltaRix.Adapters.Windows.MatchRules;

using System.ComponentModel;
using RaltaRix.Diagnostics;

/// <summary>
/// Compares only the WindowType. Style flags and text play no part in this rule.
/// </summary>
[Description("Window Style Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
public class WindowTypeMatchRule : WindowMatchRule
{
    #region WindowStyleMatchRule Members

    // Members.
    private WindowType mType;

    /// <summary>
    /// Gets or sets the window style for this MatchRule.
    /// </summary>
    [Description("Gets or sets the window style for this MatchRule"),
    ]
    public WindowType Type
    {
        // Return the member value.
        get { return mType; }

        // Set the member value
        set { mType = value; }
    }

    #endregion
        
    #region WindowMatchRule Members

    /// <summary>
    /// Set default values for the match rule.
    /// </summary>
    /// <param name="window">The IWindow to initialize the default value from.</param>        
    [Description("Set default values for the match rule.")]
    public override void Initialize(IWindow window)
    {
        // Taken from the sample window, so that window matches once the rule is initialized.
        mType = window.WindowType;
    }

    /// <summary>
    /// Check to see if IWindow matches this match rule.
    /// </summary>
    [Description("Check to see if IWindow matches this rule.")]
    public override bool IsMatch(IWindow window)
    {
        // Plain equality on WindowType, with no partial or flag-wise comparison.
        bool match = (Type == window.WindowType);
        if (!match)
        {
            // Traced only when the match fails. The rule's type comes before the target window's
            // type.
            Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - WindowType: {2}, Target WindowType: {3}", 
                GetType().Name, window, Type, window.WindowType));
        }
        return match;
    }
    #endregion
}
