/*
 * Matches a VirtualControlContainer by its native window name, using a TextMatchData pattern.
 * Initialize records the container's current name as the pattern and turns on case-insensitive
 * comparison. IsMatch reads each candidate's name, tests it against the pattern, and traces a
 * failed comparison together with the pattern's mode.
 */
#region Using Directives
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
#endregion

namespace RaltaRix.Adapters.Virtual.VirtualMatchRules
{
    [Description("Virtual Native Window Name Match Rule")]
    [MatchRuleAttribute(typeof(VirtualControlContainer), MatchRuleAllow.Allow)]
    public class VirtualControlContainerNativeWindowNameMatchRule : VirtualControlContainerMatchRule
    {
        /// <summary>
        /// The field starts as TextMatchData.Empty, and the setter swaps null for Empty. The getter
        /// therefore never returns null, which Initialize and IsMatch rely on when they dereference
        /// it.
        /// </summary>
        private TextMatchData mVirtualWindowNativeName = TextMatchData.Empty;

        #region Public Properties

        /// <summary>
        /// The expected native name for this window.
        /// </summary>
        [Description("Gets or sets the expected native control name for this window."),
        Editor("RaltaRix.Adapters.Design.Editors.TextMatchDataEditor,RaltaRix.Adapters.Design", typeof(UITypeEditor))]
        public TextMatchData VirtualWindowName
        {
            get { return (this.mVirtualWindowNativeName); }
            set
            {
                if (value == null)
                {
                    this.mVirtualWindowNativeName = TextMatchData.Empty;
                }
                else
                {
                    this.mVirtualWindowNativeName = value;
                }
            }
        }
        #endregion

        protected virtual TraceLevel FailureTraceLevel
        {
            get { return TraceLevel.Info; }
        }

        public override void Initialize(VirtualControlContainer virtualControlContainer)
        {
            // This changes the existing TextMatchData object in place rather than assigning a new
            // one. Its Mode is left as it was.
            this.VirtualWindowName.Text = virtualControlContainer.NativeWindowName;
            // Case is ignored, so a container later named "MAINWINDOW" still matches a recorded
            // "MainWindow".
            this.VirtualWindowName.IgnoreCase = true;
        }

        public override bool IsMatch(VirtualControlContainer virtualControlContainer)
        {
            bool isMatch;
            string controlName = string.Empty;

            // controlName is assigned only when the container is not null, so a null candidate is
            // traced with an empty target value.
            isMatch = (virtualControlContainer != null && this.VirtualWindowName.IsMatch(controlName = virtualControlContainer.NativeWindowName));

            if (!isMatch)
            {
                // Mode is logged next to the pattern because the same text can pass or fail
                // depending on the comparison mode.
                Diagnostic.Trace(this.FailureTraceLevel, TraceCategory.MATCHING, this.Control.Adapter, this.Control,
                    string.Format("{0} failed for target {1} - Mode: {2}, Value: {3}, Target Value: {4}", this.GetType().Name, virtualControlContainer, this.VirtualWindowName.Mode, this.VirtualWindowName, controlName));
            }

            return (isMatch);
        }
    }
}
