/*
 * Matches a virtual control by comparing one stored integer id with the candidate's id. Initialize
 * copies the id from a chosen control, and IsMatch compares that id with each candidate. On
 * success, IsMatch stamps the candidate with the time it was last matched; on failure, it writes a
 * trace. Serialize writes the rule as a hand-built JSON-style string. The rule reports that it can
 * never be deleted.
 */
#region Using Directives

using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.TypeManagement;
using System.Drawing.Design;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

[Description("TorrovioId Match Rule")]
[MatchRule(typeof(VirtualTargets.VirtualControl), MatchRuleAllow.Allow, XrayRequired = true, OtherMatchRuleAllow = MatchRuleAllow.Hide)]
public class TorrovioIdMatchRule : VirtualControlMatchRule, IInProcessMatchRule
{
    /// <summary>
    /// The expected TorrovioId for the control.
    /// </summary>
    [Browsable(false)]
    public int TorrovioId { get; set; }

    /// <summary>
    /// The expected TorrovioId for the control. This property is used for display purposes.
    /// </summary>
    [ReadOnly(true), DisplayName("TorrovioId"),
    Description("Gets or sets the expected TorrovioId for this control.")]
    public int TorrovioIdDisplay
    {
        // This is a read-only mirror of TorrovioId, so the id shown in the property grid cannot be
        // edited there; only code can change it through TorrovioId.
        get { return this.TorrovioId; }
    }

    #region CanDelete -- turned off for dragdrop matchrule since there should be only one matchrule
    [Browsable(false)]
    [MemberVisibility(TypeManagement.MemberVisibilityLevel.Internal)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override bool CanDelete
    {
        get
        {
            // Return false or else a call to rectify will occur and the rule that blindly trusts a target
            // will go away (since it can't be rectified)
            return false;
        }
    }
    #endregion

    /// <summary>
    /// The default level is Info. A subclass can override this to raise or lower the level of the
    /// failure trace without changing IsMatch.
    /// </summary>
    protected virtual TraceLevel FailureTraceLevel
    {
        get { return TraceLevel.Info; }
    }

    /// <summary>
    /// Initializes the specified control.
    /// </summary>
    /// <param name="control">The <see cref="VirtualControl"/> representing the control to initialize from.</param>
    public override void Initialize(VirtualControl virtualControl)
    {
        TorrovioId = virtualControl.TorrovioId;
    }

    /// <summary>
    /// Determines whether the <see cref="VirtualControl"/> matches this instance.
    /// </summary>
    /// <param name="control">The <see cref="VirtualControl"/> candidate to evaluate for matching.</param>
    /// <returns>
    /// 	<c>true</c> if the specified control is match; otherwise, <c>false</c>.
    /// </returns>
    public override bool IsMatch(VirtualControl virtualControl)
    {
        int torrovioId = 0;

        // The local id is assigned inside the condition only when the candidate is not null. For a
        // null candidate, the failure trace therefore reports a target value of 0. object.Equals
        // boxes both ints and compares their values, so 5 and 5 match.
        bool isMatch = (virtualControl != null && object.Equals(TorrovioId, (torrovioId = virtualControl.TorrovioId)));

        if (isMatch)
        {
            // The time is stored as a local-time string in the current culture's format, not as a
            // DateTime.
            virtualControl.XrayTimeLastMatched = DateTime.Now.ToString();
        }
        else
        {
            // The trace names the rule's own Control and adapter, not the candidate. The candidate
            // appears only in the message text.
            Diagnostic.Trace(FailureTraceLevel, TraceCategory.MATCHING, this.Control.Adapter, this.Control,
                string.Format("{0} failed for target {1} - Value: {2}, Target Value: {3}", this.GetType().Name, virtualControl, this.TorrovioId, torrovioId));
        }

        return isMatch;
    }

    #region IInProcessMatchRule Members

    public object Serialize()
    {
        // The JSON is built by concatenation rather than a serializer. The only variable part is
        // the integer, which needs no escaping.
        string rule = "{\"$type\":\"TorrovioIdMatchRule\", " +
        $"\"torrovioId\":{TorrovioId}" +
        "}";

        // For example, TorrovioId 42 yields {"ruleType":"torrovioId",
        // "ruleData":{"$type":"TorrovioIdMatchRule", "torrovioId":42}}, returned as a string boxed
        // as object.
        return "{\"ruleType\":\"torrovioId\", \"ruleData\":" + rule + "}";
    }

    #endregion
}
