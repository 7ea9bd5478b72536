using System;
using System.Drawing.Design;
using System.ComponentModel;

using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a window by the type of its .NET control.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.Default, null, true, false)]
    [Description(".NET Control Type Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class DotNetControlTypeMatchRule : WindowMatchRule
    {
        private string mControlType;

        #region Properties

        /// <summary>
        /// Gets or sets the .Net Control Type for this MatchRule
        /// </summary>
        /// <value>The .NETControl Type</value>
        [Description("Gets or sets the .Net Control Type for this MatchRule")]
        public string ControlType
        {
            get { return mControlType; }
            set { mControlType = value; }
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Initializes the specified window.
        /// </summary>
        /// <param name="window">The window.</param>
        [Description("Set default values for the match rule.")]
        public override void Initialize(IWindow window)
        {
            string controlType = DotNetHelper.GetDotNetControlType(window);
            if( controlType != null )
                mControlType = controlType.Split(',')[0];

        }

        /// <summary>
        /// Checks that the <see cref="IWindow"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="window">The <see cref="IWindow"/> object</param>
        /// <returns>Returns true if conformance</returns>
        [Description("Check to see if IWindow matches this rule.")]
        public override bool IsMatch(IWindow window)
        {
            string controlType = DotNetHelper.GetDotNetControlType(window);
            if (controlType != null)
                controlType = controlType.Split(',')[0];
            bool isMatch = controlType == ControlType;
            if ( !isMatch )
                Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - ControlName: {2}, Target ControlName: {3}", this.GetType().Name, window, ControlType, controlType));

            return isMatch;
        }
        #endregion
    }
}
