/*
 * Serves as the base for rules that match VirtualControl targets. The ITarget overloads cast the
 * target to VirtualControl and forward it to the typed abstract overloads, so other target types
 * never match. Any exception thrown during a typed match is caught and reduced to its innermost
 * message, traced as an error, and treated as no match, so one failing control does not stop the
 * search through other targets. Initialize does not catch exceptions, so failures there reach the
 * caller.
 */
#region Using Directives

using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules;

[MatchRule(typeof(VirtualControl), MatchRuleAllow.Allow)]
[ToolboxItem(false)]
public abstract class VirtualControlMatchRule : MatchRule
{
    #region Private Members

    TextMatchData mNativeControlName = TextMatchData.Empty;

    #endregion

    public abstract void Initialize(VirtualControl virtualControl);
    public abstract bool IsMatch(VirtualControl virtualControl);
    public override bool IsMatch(ITarget target)
    {
        bool isMatch = false;
        VirtualControl virtualControl = target as VirtualControl;
        if (virtualControl != null)
        {
            try
            {
                isMatch = this.IsMatch(virtualControl);
            }
            catch (Exception ex)
            {
                // Wrapped exceptions often hide the real cause, so the chain is followed to its
                // deepest InnerException before the message is logged.
                Exception innermost = ex;
                while (innermost.InnerException != null)
                {
                    innermost = innermost.InnerException;
                }
                // No adapter or control is passed, so the trace can identify the target only by
                // its Uri in the message.
                Diagnostic.TraceError(TraceCategory.ADAPTERS, null, null,
                    $"{nameof(VirtualControlMatchRule)}.{nameof(IsMatch)}: Id={virtualControl.Uri} - An exception was thrown while attempting to match: {innermost.Message}.  Matching will continue for other targets.");
            }
        }

        return (isMatch);
    }
    public override void Initialize(IControl control, ITarget target)
    {
        VirtualControl virtualControl = target as VirtualControl;
        if (virtualControl != null)
        {
            this.Initialize(virtualControl);
        }
    }
}
