using System;
using System.Drawing.Design;
using System.ComponentModel;

using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a module by its file version.
    /// </summary>
    [MatchRuleAttribute(typeof(IWindowsModule), MatchRuleAllow.Default, null, true, false)]
    [Description("Module Version Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class ModuleVersionMatchRule : RaltaRix.Adapters.MatchRules.TextMatchRule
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
            IWindowsModule module = target as IWindowsModule;
            if (module != null)
                isMatch = base.IsMatch(target, module.FileVersion.ToString(4));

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
            IWindowsModule module = target as IWindowsModule;
            if (module == null)
                throw new ArgumentException("Target does not implement IWindowsModule.");

            this.Initialize(control, module, null);
        }

        /// <summary>
        /// Initializes the specified control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="module">The module.</param>
        /// <param name="data">The data.</param>
        public void Initialize(IControl control, IWindowsModule module, ITargetFactoryConfigurationData data)
        {
            if (data != null)
            {
                Text.Text = data.Version;
                Text.Mode = data.VersionMatchMode;
                Text.IgnoreCase = true;
            }
            else
            {
                Text.Text = module.FileVersion.ToString();
                Text.Mode = TextMatchMode.Simple;
                Text.IgnoreCase = true;
            }
            base.Initialize(control, module);
        }
        #endregion
    }
}
