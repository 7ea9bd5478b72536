using System;

namespace RaltaRix.Automation.Design.Services
{
    /// <summary>
    /// Provides a mechanism for monitoring for changes to designer options that impact the automation designer.
    /// </summary>
    public interface IAutomationDesignerOptionsChangeNotifier
    {
        /// <summary>
        /// Raised when designer options change that impact displaying of the automation elements.
        /// </summary>
        event EventHandler DesignerOptionsChanged;
    }
}
