using System;
using System.ComponentModel;

using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a process by its name, ignoring case.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindowsProcess), MatchRuleAllow.Default, null, true, false)]
    [Description("Process Name Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class ProcessNameMatchRule : MatchRule
    {
        #region lable
        private string mName;
        #endregion data

        #region public MatchRule data
        /// <summary>
        /// Gets or sets the name of the process to match
        /// </summary>
        public string ProcessName
        {
            get
            {
                return this.mName;
            }
            set
            {
                this.mName = value;
            }
        }
        #endregion

        #region overrides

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
                IWindowsProcess owner = target as IWindowsProcess;
                if (owner.Name != null)
                {
                    isMatch = ProcessName.ToLower() == owner.Name.ToLower();
                    if (!isMatch)
                        Diagnostic.TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, Control, string.Format("{0} failed for window {1} - ProcessName: {2}, Target ProcessName: {3}", this.GetType().Name, target, this.ProcessName, owner.Name));
                }
            }

            return isMatch;
        }


        /// <summary>
        /// Sets default values based on <paramref name="target"/>
        /// </summary>
        /// <param name="control">The system matching object.</param>
        /// <param name="target">The target object.</param>
        public override void Initialize(IControl control, ITarget target)
        {
            this.mName = ((IWindowsProcess)target).Name;
        }
        #endregion
    }
}
