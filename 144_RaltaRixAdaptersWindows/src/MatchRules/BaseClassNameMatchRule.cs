namespace RaltaRix.Adapters.Windows.MatchRules;

using System.ComponentModel;

/// <summary>
/// Matches the class the window was created from (the real class of a superclassed window).
/// </summary>
[Description("Base Class Name Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class BaseClassNameMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
{
    [Description("Returns true if the window matches this match rule.")]
    public override bool IsMatch(ITarget target)
    {
        IWindow window = target as IWindow;
        return window != null && IsMatch(window, window.RealWindowClassName);
    }

    [Description("Object from which to derive default values.")]
    public override void Initialize(IControl control, ITarget target)
    {
        Text.Text = ((IWindow)target).RealWindowClassName;
        Text.IgnoreCase = true;
    }
}
