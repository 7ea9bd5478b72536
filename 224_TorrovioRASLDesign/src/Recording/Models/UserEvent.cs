/*
 * A recorded user event on a UI element, with selected items, the raw UIEvent behind it, new and
 * old values and a screenshot file.
 */
using System.Collections.Generic;
using UIAutomationClient;

namespace Torrovio.RASL.Design.Recording.Models;

public class UserEvent
{
    public string EventTypeName { get; set; }

    private UserEventType mEventType;
    public UserEventType EventType
    {
        get => mEventType;
        set
        {
            mEventType = value;
            EventTypeName = value.ToString();
        }
    }

    public UIElement UIElement { get; set; }

    /// <summary>
    /// Get-only and created up front, so callers add items to this list rather than replace it.
    /// </summary>
    public List<UIElement> SelectedItems { get; } = new List<UIElement>();

    public UIEvent UIEvent { get; set; }
    public string Value { get; set; }
    public string OldValue { get; set; }

    public string ScreenshotFile { get; set; }
}
