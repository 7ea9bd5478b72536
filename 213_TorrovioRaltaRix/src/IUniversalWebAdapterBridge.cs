/*
 * Declares a bridge contract extending IBaseAdapterBridge with members for building an application
 * model, finding and foregrounding windows, holding a start page, and highlighting elements.
 */
using System;
using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.RaltaRix;

public interface IUniversalWebAdapterBridge : IBaseAdapterBridge
{
    public ApplicationModel GetApplicationModel(DateTime? lastAutomationEvent, int lastCompellingEventTimeout, int maxIdleTimeout);

    IntPtr FindTopWindowHandle();

    string? StartPage { get; set; }

    void HighlightElement(string uriString, string text);

    void UnHighlightElement(string uriString);

    void SetForegroundWindow(IntPtr hwnd);
}
