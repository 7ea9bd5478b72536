/*
 * Matches windows by their text through the inherited text comparison. IsMatch reads window.Text
 * and passes it to the base comparison, and returns false for targets that are not windows.
 * Initialize copies the text of a sample window as the expected value and turns on
 * case-insensitive comparison.
 */
namespace RaltaRix.Adapters.Windows.MatchRules;

using System;
using System.ComponentModel;
using RaltaRix.Diagnostics;

[Description("Window Text Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class WindowTextMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
{
    /// <summary>
    /// Returns true if the window matches this match rule.
    /// </summary>
    [Description("Returns true if the window matches this match rule.")]
    public override bool IsMatch(ITarget target)
    {
        try
        {
            IWindow window = target as IWindow;
            if (window != null)
                return IsMatch(window, window.Text);
        }
        catch (SendMessageTimeoutException e)
        {
            // A timeout thrown while reading the window text is published, and the rule then falls
            // through to false.
            Diagnostics.Diagnostic.PublishException(e);
        }
        return false;
    }
        
    [Description("Object from which to derive default values.")]
    public override void Initialize(IControl control, ITarget target)
    {
        // Cast the target to IWindow
        IWindow window = (IWindow) target;

        // Use the window's text                
        Text.Text = window.Text;
        // The text captured from the window is compared ignoring case by default.
        Text.IgnoreCase = true;
    }
} // class WindowTextMatchRule
