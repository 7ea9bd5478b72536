#region Using Directives
using RaltaRix.Adapters.Virtual.VirtualTargets;
using System.ComponentModel;
using System.Drawing.Design;
#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

/// <summary>
/// Matches a virtual control by its virtual class name (the class name its translator reports).
/// </summary>
[Description("Virtual Class Name Match Rule")]
[MatchRule(typeof(VirtualControl), MatchRuleAllow.Allow)]
public class VirtualClassNameMatchRule : VirtualControlMatchRule
{
    private TextMatchData mClassName = TextMatchData.Empty;

    /// <summary>
    /// The expected virtual class name of the control.
    /// </summary>
    [
    Description("Gets or sets the expected virtual class name."),
    Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
    public TextMatchData ClassName
    {
        get { return (this.mClassName); }
        set { this.mClassName = value ?? TextMatchData.Empty; }
    }

    public override void Initialize(VirtualControl virtualControl)
    {
        this.mClassName.Text = virtualControl.VirtualClassName;
        this.mClassName.IgnoreCase = true;
    }

    public override bool IsMatch(VirtualControl virtualControl)
    {
        return (virtualControl != null && this.mClassName.IsMatch(virtualControl.VirtualClassName));
    }
}
