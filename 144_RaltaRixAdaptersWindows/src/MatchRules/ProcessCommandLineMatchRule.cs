using System;
using System.Drawing.Design;
using System.ComponentModel;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a process by its command line.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindowsProcess), MatchRuleAllow.Default, null, true, false)]
    [Description("Process Command Line Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class ProcessCommandLineMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
    {
        #region IsMatch

        /// <summary>
        /// Checks that the <see cref="ITarget"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="target">The <see cref="ITarget"/> object</param>
        /// <returns>Returns true if conformance</returns>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            if (target is IWindowsProcess)
            {
                IWindowsProcess owner = (IWindowsProcess)target;
                if (owner.CommandLine != null)
                    isMatch = base.IsMatch(target, owner.CommandLine);
            }
            return isMatch;
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Object from which to derive default values.
        /// </summary>
        /// <param name="control">The system matching object.</param>
        /// <param name="target">The target object.</param>
        public override void Initialize(IControl control, ITarget target)
        {
            IWindowsProcess process = (IWindowsProcess)target;
            if (process.CommandLine != null)
            {
                Text.Text = process.CommandLine;
                Text.IgnoreCase = true;
            }
        }
        #endregion
    }
}
