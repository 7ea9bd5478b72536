/*
 * Watches window-creation events and, when a window of class "zafwindow" with control id 20
 * appears, binds its handle to a new Control held as the session's text control.
 */
using System;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.Windows.Generic.Native;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;

namespace RaltaRix.Adapters.Text.Windows.ADS.WB32.Native;

public class ADSWB32TextWindowsSession(ADSWB32TextWindowsAdapter adapter, bool supportsAsyncNotification) : TextWindowsSession(adapter, supportsAsyncNotification)
{
    protected override void OnWindowCreated(object? sender, WindowEventArgs args)
    {
        // The class name is lowered and trimmed first, so " ZafWindow " also matches.
        if (args.Window.WindowClassName.ToLower().Trim() == "zafwindow")
        {
            if (args.Window.ControlId == 20)
            {
                // Each later matching window replaces any text control set before.
                this.mTextControl = new Control();
                ((Window)this.mTextControl).Initialize(args.Window.Handle);
            }
        }
    }
}
