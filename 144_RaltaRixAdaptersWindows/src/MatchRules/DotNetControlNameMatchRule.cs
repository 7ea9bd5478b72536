using System;
using System.Drawing.Design;
using System.ComponentModel;

using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a window by the name of its .NET control.
    /// </summary>
    [Description(".NET Control Name Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    [MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.Default, null, true, false)]
    public class DotNetControlNameMatchRule : TextMatchRule
    {
        #region IsMatch
        /// <summary>
        /// Checks that the <see cref="ITarget"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="target">The <see cref="ITarget"/> object</param>
        /// <returns>Returns true if conformance</returns>
        [Description("Returns true if the window matches this match rule.")]
        public override bool IsMatch(ITarget target)
        {
            try
            {
                if (target is IWindow)
                {
                    IWindow owner = (IWindow)target;
                    string controlName = DotNetHelper.GetDotNetControlName(owner);
                    return IsMatch(owner, controlName);
                }
                else
                {
                    return false;
                }
            }
            catch (SendMessageTimeoutException ex)
            {
                Diagnostic.PublishException( ex );
            }
            return false;
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Initializes the owner with default values.
        /// </summary>
        /// <param name="control">The system matching object.</param>
        /// <param name="target">The target object.</param>
        [Description("Object from which to derive default values.")]
        public override void Initialize(IControl control, ITarget target)
        {
            IWindow window = (IWindow)target;
            Text.Text = DotNetHelper.GetDotNetControlName(window);
            Text.IgnoreCase = true;
        }
        #endregion
    }
}
