/*
 * Base class for match rules that test window targets. The ITarget overload of IsMatch returns
 * false for anything that is not an IWindow and forwards windows to the abstract IWindow overload.
 * The generic Initialize forwards to the IWindow Initialize. A SendMessageTimeoutException raised
 * during matching is published and counted as no match.
 */
namespace RaltaRix.Adapters.Windows.MatchRules;

using System.ComponentModel;

[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public abstract class WindowMatchRule : MatchRule
{
    #region IMatchRule Members

    [Description("Inheritors must override this method to set default values for the match rule.")]
    public abstract void Initialize(IWindow window);

    [Description("Inheritors must override this method to match the Win32Item")]
    public abstract bool IsMatch(IWindow window);

    /// <summary>
    /// Returns true if the window matches this match rule.
    /// </summary>
    [Description("Returns true if the window matches this match rule.")]
    public override bool IsMatch(ITarget target)
    {
        try
        {          
            bool match = false;
            if (target is IWindow)
                match = IsMatch((IWindow)target);
            return match;
        }
        catch (SendMessageTimeoutException e)
        {
            Diagnostics.Diagnostic.PublishException(e);
        }
        
        return false;
    }

    [Description("Sets the default values for the match rule.")]
    public override void Initialize(IControl control, ITarget target)
    {
        // The cast has no check, so a target that is not an IWindow throws InvalidCastException.
        Initialize((IWindow) target);
    }

    #endregion
}
