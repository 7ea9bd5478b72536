using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Text.RegularExpressions;

using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a window by its .NET window class name.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.Default, null, true, false)]
    [Description(".NET Window Class Name Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class DotNetClassNameMatchRule : WindowMatchRule
    {
        private string mClassName;

        #region Properties

        /// <summary>
        /// Gets or sets the .Net class name for this MatchRule
        /// </summary>
        /// <value>The .NET class name</value>
        [Description("Gets or sets the .Net class name for this MatchRule")]
        public string DotNetClassName
        {
            get { return mClassName; }
            set { mClassName = value; }
        }

        #endregion

        #region Initialize/IsMatch

        /// <summary>
        /// Initializes the specified window.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <exception cref="T:System.NotSupportedException">Class name is not an .NET window class name.</exception>
        [Description("Set default values for the match rule.")]
        public override void Initialize(IWindow window)
        {
            if (!DotNetHelper.IsDotNetClassName(window.WindowClassName, out mClassName))
            {
                throw new System.NotSupportedException("Class name is not an .NET window class name.");
            }
        }

        /// <summary>
        /// Checks that the <see cref="IWindow"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="window">The <see cref="IWindow"/> object</param>
        /// <returns>Returns true if conformance</returns>
        [Description("Check to see if IWindow matches this rule.")]
        public override bool IsMatch(IWindow window)
        {
            bool isMatch = false;
            string className;
            if (DotNetHelper.IsDotNetClassName(window.WindowClassName, out className))
            {
                isMatch = (className == mClassName);
                if (!isMatch)
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - DotNetClassName: {2}, Target DotNetClassName: {3}", this.GetType().Name, window, DotNetClassName, className));
            }

            return isMatch;
        }
        #endregion
    }
}
