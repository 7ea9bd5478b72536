/*
 * Pairs an automation name with its output values; the constructor stores the given array
 * reference without copying, and both properties stay settable later.
 */
namespace Torrovio.RobotRuntimeHelper.UI.Windows
{
    internal class AutomationInvokeReturnArgs
    {
        #region Properties

        internal string AutomationName { get; set; }

        internal object[] Outputs { get; set; }

        #endregion

        #region Constructors

        public AutomationInvokeReturnArgs(string automationName, object[] outputs)
        {
            AutomationName = automationName;
            Outputs = outputs;
        }

        #endregion
    }
}
