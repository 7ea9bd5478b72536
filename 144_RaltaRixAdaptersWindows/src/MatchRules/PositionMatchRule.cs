using System.ComponentModel;

using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using System.Drawing.Design;
using System.Drawing;
using System.Reflection;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a window by the location of its bounds.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindow), MatchRuleAllow.Default, null, true, false)]
    [Description("Position Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class PositionMatchRule : WindowMatchRule, IAssemblyReferenceProvider
    {
        private Point mPoint;
        #region Properties

        /// <summary>
        /// Gets or sets the position for this MatchRule
        /// </summary>
        /// <value>The Position.</value>
        [Description("Gets or sets the position for this MatchRule")]
        public Point Point
        {
            get { return mPoint; }
            set { mPoint = value; }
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
            mPoint = window.Bounds.Location;
        }

        /// <summary>
        /// Checks that the <see cref="IWindow"/> object conforms with the MatchRule
        /// </summary>
        /// <param name="window">The <see cref="IWindow"/> object</param>
        /// <returns>Returns true if conformance</returns>
        [Description("Check to see if IWindow matches this rule.")]
        public override bool IsMatch(IWindow window)
        {
            bool isMatch = (window.Bounds.Location == Point);
            if (!isMatch)
                Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control, string.Format("{0} failed for window {1} - Point: {2}, Target Point: {3}", this.GetType().Name, window, Point, window.Bounds.Location));

            return isMatch;
        }
        #endregion

        #region IAssemblyReferenceProvider members
        /// <summary>
        /// Retrieves the AssemblyNames referenced within the component.
        /// </summary>
        /// <returns>The name of the assembly that defines <see cref="Point"/>.</returns>
        public AssemblyName[] GetReferencedAssemblies()
        {
            return new AssemblyName[] { typeof(Point).Assembly.GetName() };
        }
        #endregion
    }
}
