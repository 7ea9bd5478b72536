/*
 * One raw UI event with an id, a timestamp and a target element. Setting EventType also stores its
 * name in EventTypeName.
 */
using System;
using UIAutomationClient;

namespace Torrovio.RASL.Design.Recording.Models;

public class UIEvent
{
    public int Id { get; set; }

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
    public DateTime TimeStamp { get; set; }

    public UIElement UIElement { get; set; }
    public UIEvent()
    {
    }
}
