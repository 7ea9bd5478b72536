/*
 * Matches a VirtualControl by its ID, using a TextMatchData pattern. Initialize records the
 * control's ID as the pattern and sets case-insensitive comparison. IsMatch tests each candidate's
 * ID against the pattern and traces a failure together with the mode, the pattern and the value it
 * found.
 */
#region Using Directives
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Drawing.Design;
using System.Diagnostics;


#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

[Description("Virtual ID Match Rule")]
[MatchRule(typeof(VirtualControl), MatchRuleAllow.Allow)]
public class VirtualControlIdMatchRule : VirtualControlMatchRule
{
    /// <summary>
    /// The setter replaces null with TextMatchData.Empty, so this field is never null when
    /// Initialize and IsMatch use it.
    /// </summary>
    private TextMatchData mVirtualControlId = TextMatchData.Empty;

    #region Public Properties

    /// <summary>
    /// The expected ID for this control.
    /// </summary>
    [
    Description("Gets or sets the expected virtual control ID."),
    Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
    public TextMatchData ControlId
    {
        get { return (this.mVirtualControlId); }
        set
        {
            if (value == null)
            {
                this.mVirtualControlId = TextMatchData.Empty;
            }
            else
            {
                this.mVirtualControlId = value;
            }
        }
    }
    #endregion

    protected virtual TraceLevel FailureTraceLevel
    {
        get { return TraceLevel.Info; }
    }

    public override void Initialize(VirtualControl virtualControl)
    {
        // This writes through the field to the current TextMatchData object, bypassing the
        // property setter. Mode is left unchanged.
        this.mVirtualControlId.Text = virtualControl.ID;
        this.mVirtualControlId.IgnoreCase = true;
    }

    public override bool IsMatch(VirtualControl virtualControl)
    {
        bool isMatch;
        string controlId = string.Empty;

        // controlId keeps its empty default when the candidate is null, so the trace then shows an
        // empty target value.
        isMatch = (virtualControl != null && this.mVirtualControlId.IsMatch(controlId = virtualControl.ID));

        if (!isMatch)
        {
            // The message is built only on failure, so a successful match does no formatting work.
            var message = $"{this.GetType().Name} failed for target {virtualControl} - Mode: {this.ControlId.Mode}, Value: {this.ControlId}, Target Value: {controlId}";
            Diagnostic.Trace(this.FailureTraceLevel, TraceCategory.MATCHING, this.Control.Adapter, this.Control, message);
        }

        return (isMatch);
    }
}
