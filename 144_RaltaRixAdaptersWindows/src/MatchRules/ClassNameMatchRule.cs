namespace RaltaRix.Adapters.Windows.MatchRules;

using System.ComponentModel;

/// <summary>
/// Matches the window class name; Windows compares class names without regard to case, so by default this rule does too.
/// </summary>
[Description("Class Name Match Rule")]
[MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.IncludeWithMatchRules)]
[DesignerCategory("Code")]
[ToolboxItem(false)]
public class ClassNameMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
{
    [Description("Returns true if the window matches this match rule.")]
    public override bool IsMatch(ITarget target)
    {
        IWindow window = target as IWindow;
        return window != null && IsMatch(window, window.WindowClassName);
    }

    [Description("Object from which to derive default values.")]
    public override void Initialize(IControl control, ITarget target)
    {
        Text.Text = ((IWindow)target).WindowClassName;
        Text.IgnoreCase = true;
    }
}
