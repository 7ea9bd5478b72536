/*
 * Snapshot of a UI element captured while recording: identity, control type, bounds, value,
 * process and window handle, a Hierarchy list of further elements and an optional attached web
 * element. It can wrap either a managed AutomationElement or a COM IUIAutomationElement. Each
 * constructor sets only one of them, and both are excluded from JSON, so only the plain properties
 * are serialised.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using UIAutomationClient;
using Newtonsoft.Json;

namespace Torrovio.RASL.Design.Recording.Models;

public class UIElement
{

     public UIElement()
     {
         
     }

    /// <summary>
    /// Only the wrapper reference is stored; none of the descriptive properties are filled from it
    /// here.
    /// </summary>
    public UIElement(AutomationElement automationElement)
    {

        AutomationElement = automationElement;
    }

    public UIElement(IUIAutomationElement automationElement)
     {
        ComElement = automationElement;
    }

     public string Id { get; set; }
     public string Name { get; set; }
     public string ClassName { get; set; }
     public int ControlTypeId { get; set; }
     public string ControlTypeName { get; set; }
     public string ControlTypePath { get; set; }
     public int SiblingIndex { get; set; }
     public TechnologyType Technology { get; set; }
     public string Value { get; set; }
     public string AppName { get; set; }
     public string ExePath { get; set; }
     public string HelpText { get; set; }
     public IntPtr Hwnd { get; set; }
     public int ProcessId { get; set; }
     public bool IsMultiSelect { get; set; }
     public bool IsPassword { get; set; }
     public List<UIElement> Hierarchy { get; set; } = new List<UIElement>();
     [JsonIgnore]
     public AutomationElement AutomationElement { get; }
     [JsonIgnore]
     public IUIAutomationElement ComElement {get; }
     public System.Windows.Rect Rect { get; set; }
     public WebElement AttachedWebElement { get; set; }
}
