/*
 * Pairs an automation name with its input values; both properties stay settable, and the array is
 * stored by reference as passed.
 */
namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    internal class AutomationInvokeArgs
    {
        #region Properties

        internal string AutomationName { get; set; }

        internal object[] Inputs { get; set; }

        #endregion

        #region Constructors

        public AutomationInvokeArgs(string automationName, object[] inputs)
        {
            AutomationName = automationName;
            Inputs = inputs;
        }

        #endregion
    }
}
