/*
 * Declares the three UI Automation event kinds Window, FocusChanged and Synthesized, plus a
 * callback delegate that receives an ITarget for a dialog.
 */
using UIA = UIAutomationClient;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;
using Torrovio.UIAutomation.EventHandlers;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using Common = Torrovio.UIAutomation;

namespace Torrovio.UIAutomation.DialogMonitoring
{
    /// <summary>
    /// UIA Event
    /// </summary>
    public enum UIAutomationEventType
    {
        Window,
        FocusChanged,
        Synthesized
    }

    public delegate void UIAutomationDialogDelegate(ITarget dialogTarget);
}
