/*
 * Builds a JSON snapshot of a running application's UI Automation tree through the COM client. The
 * first top-level window owned by the process becomes the root ControlModel, and a raw-view walk
 * adds every descendant depth-first. A shared name set keeps display names unique, and a shared
 * counter gives each element a sequential reference id. Items of list-, tree- and data-item types
 * are dropped together with their subtrees. The result is wrapped in an ApplicationModel and
 * serialized. A polling helper can wait for the window to appear first, and a recursive lookup
 * finds a control in a built model by its reference id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.Shared;
using UIAutomationClient;
using IPauseService = Torrovio.Core.Services.IPauseService;

namespace Torrovio.Autopilot.Design.Services
{
  [Service(typeof(IUIAutomationHierarchyService))]
  public class UIAutomationHierarchyServiceCom : IUIAutomationHierarchyService
  {
    /// <summary>
    /// The first lookup plus up to MAX_RETRIES more, each after a sleep of this length, gives about
    /// five seconds of waiting at most.
    /// </summary>
    private const int RETRY_INTERVAL_MILLIS = 1000;
    private const int MAX_RETRIES = 5;

    private readonly ISerializerService mSerializerService;
    private readonly IComUIAutomationProvider mComUIAutomationProvider;
    private readonly ILogger mLogger;
    private readonly IPauseService mPauseService;
    /// <summary>
    /// Elements whose mapped type is in this set are left out of the model, and their children are
    /// never visited.
    /// </summary>
    private readonly ISet<string> mUnsupportedTypes;

    public UIAutomationHierarchyServiceCom(
      ISerializerService serializerService, 
      IComUIAutomationProvider comUIAutomationProvider, 
      ILogger logger,
      IPauseService pauseService)
    {
      mSerializerService = serializerService;
      mComUIAutomationProvider = comUIAutomationProvider;
      mLogger = logger;
      mPauseService = pauseService;
      mUnsupportedTypes = new HashSet<string>()
      {
        "ControlType.ListItem",
        "ControlType.TreeItem",
        "ControlType.DataItem",
      };
    }

    /// <summary>
    /// Both name arguments must be non-empty. It returns null, with a null model, when the process
    /// has no top-level window. Otherwise the window becomes the single top-level container at
    /// depth 0 with reference id 1.
    /// </summary>
    public string GetUIAutomationHierarchyJson(int processId, string applicationName, string applicationType, out ApplicationModel applicationModel)
    {
      if (string.IsNullOrEmpty(applicationName))
      {
        throw new ArgumentNullException(nameof(applicationName));
      }

      if (string.IsNullOrEmpty(applicationType))
      {
        throw new ArgumentNullException(nameof(applicationType));
      }

      var root = mComUIAutomationProvider.GetAutomationObject().GetRootElement();
      var window = FindElementByProcessId(root, processId);
      if (window == null)
      {
        applicationModel = null;
        return null;
      }

      // Passed by ref through every CreateModel call, so ids stay unique and increase in
      // depth-first, pre-order visit order.
      var nextId = 1;
      const int depth = 0;
      // The application name is reserved up front in lowercase, so a control with the same name,
      // for example a main window titled like the app, is renamed with a numeric suffix.
      ISet<string> names = new HashSet<string>() { applicationName.ToLower() };

      // The top element has no container, so its TopLevelReferenceId metadata is -1.
      var top = CreateModel(names, null, window, depth, ref nextId);

      // The top model is passed both as the container and as the parent, so every descendant
      // records the top model's id as TopLevelReferenceId.
      WalkThroughTree(names, top, window, top, depth + 1, ref nextId);

      applicationModel = new ApplicationModel()
      {
        ApplicationName = applicationName,
        Technology = applicationType
      };

      applicationModel.TopLevelContainers.Add(top);

      return mSerializerService.Serialize(applicationModel);
    }

    /// <summary>
    /// Waits until the application is ready to be scraped for UI Automation.
    /// </summary>
    public bool WaitForApplicationToBeReady(int processId)
    {
      var root = mComUIAutomationProvider.GetAutomationObject().GetRootElement();
      var window = FindElementByProcessId(root, processId);
      // The root element is fetched once and reused. The loop stops as soon as the window is found
      // or after MAX_RETRIES sleeps, so there are at most six lookups in total.
      for (int i = 1; window == null && i <= MAX_RETRIES; i++)
      {
        mLogger.LogDebug<UIAutomationHierarchyServiceCom>(StudioLoggerConsts.AUTOPILOT, $"Retry {i}: Application was not ready to be scraped for UIAutomation. Going to wait {RETRY_INTERVAL_MILLIS} milliesconds and will try again.");
        mPauseService.Sleep(RETRY_INTERVAL_MILLIS);
        window = FindElementByProcessId(root, processId);
      }
      return window != null;
    }

    /// <summary>
    /// Tree walk through the model to find an element with the given id.
    /// </summary>
    public ControlModel GetElementById(IApplicationControlModel model, int elementId)
    {
      if (model == null)
      {
        return null;
      }

      // Depth-first pre-order search: the node itself is checked before its children, and the
      // first match wins. A node that isn't a ControlModel is never matched itself, but its
      // children are still searched.
      if (model is ControlModel controlModel && controlModel.ElementReferenceId == elementId)
      {
        return controlModel;
      }

      foreach (ControlModel control in model.GetChildren())
      {
        var found = GetElementById(control, elementId);

        if (found != null)
        {
          return found;
        }
      }

      return null;
    }

    /// <summary>
    /// Only the direct children of the desktop root are searched, which are the top-level windows,
    /// and the first one whose process id matches is returned, or null.
    /// </summary>
    private IUIAutomationElement FindElementByProcessId(IUIAutomationElement root, int processId)
    {
      var automation = mComUIAutomationProvider.GetAutomationObject();
      var processIdCondition = automation.CreatePropertyCondition(
        UIA_PropertyIds.UIA_ProcessIdPropertyId,
        processId);

      return root.FindFirst(TreeScope.TreeScope_Children, processIdCondition);
    }

    /// <summary>
    /// Reserves a unique name, creates the model and its metadata, and consumes one reference id.
    /// The name set and the id counter are both changed even when the caller later discards the
    /// model.
    /// </summary>
    private ControlModel CreateModel(ISet<string> controlNames, ControlModel containerModel, IUIAutomationElement element, int depth, ref int nextId)
    {
      // Falls back to the AutomationId when the element has no name.
      var name = string.IsNullOrEmpty(element.CurrentName) ? element.CurrentAutomationId : element.CurrentName;
      // Duplicates are detected case-insensitively, and a suffix starting at 1 is appended until
      // the name is free. For example, with "ok" and "ok1" already taken, "OK" becomes "OK2"; the
      // suffixed name keeps its original casing.
      if (controlNames.Contains(name.ToLower()))
      {
        var counter = 1;
        var numberedName = name + (counter++).ToString();
        while (controlNames.Contains(numberedName.ToLower()))
        {
          numberedName = name + (counter++).ToString();
        }
        name = numberedName;
      }
      controlNames.Add(name.ToLower());

      // The ControlId is the AutomationId when it has any non-whitespace text. Otherwise it is the
      // unique name with all whitespace removed, so "Save As1" gives "SaveAs1".
      var model = new ControlModel()
      {
        ControlId = string.IsNullOrWhiteSpace(element.CurrentAutomationId) ? 
          System.Text.RegularExpressions.Regex.Replace(name, @"\s", "") : element.CurrentAutomationId,
        ControlType = GetControlTypeProgrammaticName(element.CurrentControlType, element.CurrentClassName),
        ElementReferenceId = nextId,
      };

      // Depth is the tree level (0 for the window). TopLevelReferenceId is the container's
      // reference id, or -1 when there is no container. The COM IsEnabled integer becomes a bool,
      // and any non-zero value counts as true.
      var metadata = new Dictionary<string, object>()
      {
        ["Name"] = name,
        ["AutomationId"] = element.CurrentAutomationId,
        ["ClassName"] = element.CurrentClassName,
        ["FrameworkId"] = element.CurrentFrameworkId,
        ["ProcessId"] = element.CurrentProcessId,
        ["BoundingRectangle"] = ConvertRect(element.CurrentBoundingRectangle),
        ["IsEnabled"] = element.CurrentIsEnabled != 0,
        ["WindowHandle"] = element.CurrentNativeWindowHandle,
        ["Depth"] = depth,
        ["TopLevelReferenceId"] = containerModel?.ElementReferenceId ?? -1
      };

      // Only tab items get IsSelected, and only when they expose the selection item pattern;
      // otherwise the key is absent.
      if (model.ControlType == "ControlType.TabItem")
      {
        var pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId);
        if (pattern is IUIAutomationSelectionItemPattern selectionItemPattern)
        {
          metadata.Add("IsSelected", selectionItemPattern.CurrentIsSelected != 0);
        }
      }

      model.Metadata = metadata;

      // Incremented after the id has been assigned, so the next element gets the following number.
      nextId++;

      return model;
    }

    /// <summary>
    /// Maps a UI Automation control type id to a "ControlType.X" string. List controls are split
    /// further by class name: a class name containing "listview" wins over one containing
    /// "listbox", and anything else stays "ControlType.List". Unknown ids become "ControlType."
    /// followed by the numeric id.
    /// </summary>
    private string GetControlTypeProgrammaticName(int controlTypeId, string className)
    {
      return controlTypeId switch
      {
        (int)UIA_ControlTypeIds.UIA_ButtonControlTypeId => "ControlType.Button",
        (int)UIA_ControlTypeIds.UIA_CalendarControlTypeId => "ControlType.Calendar",
        (int)UIA_ControlTypeIds.UIA_CheckBoxControlTypeId => "ControlType.CheckBox",
        (int)UIA_ControlTypeIds.UIA_ComboBoxControlTypeId => "ControlType.ComboBox",
        (int)UIA_ControlTypeIds.UIA_EditControlTypeId => "ControlType.Edit",
        (int)UIA_ControlTypeIds.UIA_HyperlinkControlTypeId => "ControlType.Hyperlink",
        (int)UIA_ControlTypeIds.UIA_ImageControlTypeId => "ControlType.Image",
        (int)UIA_ControlTypeIds.UIA_ListItemControlTypeId => "ControlType.ListItem",
        (int)UIA_ControlTypeIds.UIA_ListControlTypeId =>
          className.ContainsIgnoreCase("listview")
            ? "ControlType.ListView"
            : className.ContainsIgnoreCase("listbox")
              ? "ControlType.ListBox"
              : "ControlType.List",
        (int)UIA_ControlTypeIds.UIA_MenuControlTypeId => "ControlType.Menu",
        (int)UIA_ControlTypeIds.UIA_MenuBarControlTypeId => "ControlType.MenuBar",
        (int)UIA_ControlTypeIds.UIA_MenuItemControlTypeId => "ControlType.MenuItem",
        (int)UIA_ControlTypeIds.UIA_ProgressBarControlTypeId => "ControlType.ProgressBar",
        (int)UIA_ControlTypeIds.UIA_RadioButtonControlTypeId => "ControlType.RadioButton",
        (int)UIA_ControlTypeIds.UIA_ScrollBarControlTypeId => "ControlType.ScrollBar",
        (int)UIA_ControlTypeIds.UIA_SliderControlTypeId => "ControlType.Slider",
        (int)UIA_ControlTypeIds.UIA_SpinnerControlTypeId => "ControlType.Spinner",
        (int)UIA_ControlTypeIds.UIA_StatusBarControlTypeId => "ControlType.StatusBar",
        (int)UIA_ControlTypeIds.UIA_TabControlTypeId => "ControlType.Tab",
        (int)UIA_ControlTypeIds.UIA_TabItemControlTypeId => "ControlType.TabItem",
        (int)UIA_ControlTypeIds.UIA_TextControlTypeId => "ControlType.Text",
        (int)UIA_ControlTypeIds.UIA_ToolBarControlTypeId => "ControlType.ToolBar",
        (int)UIA_ControlTypeIds.UIA_ToolTipControlTypeId => "ControlType.ToolTip",
        (int)UIA_ControlTypeIds.UIA_TreeControlTypeId => "ControlType.Tree",
        (int)UIA_ControlTypeIds.UIA_TreeItemControlTypeId => "ControlType.TreeItem",
        (int)UIA_ControlTypeIds.UIA_CustomControlTypeId => "ControlType.Custom",
        (int)UIA_ControlTypeIds.UIA_GroupControlTypeId => "ControlType.Group",
        (int)UIA_ControlTypeIds.UIA_ThumbControlTypeId => "ControlType.Thumb",
        (int)UIA_ControlTypeIds.UIA_DataGridControlTypeId => "ControlType.DataGrid",
        (int)UIA_ControlTypeIds.UIA_DataItemControlTypeId => "ControlType.DataItem",
        (int)UIA_ControlTypeIds.UIA_DocumentControlTypeId => "ControlType.Document",
        (int)UIA_ControlTypeIds.UIA_SplitButtonControlTypeId => "ControlType.SplitButton",
        (int)UIA_ControlTypeIds.UIA_WindowControlTypeId => "ControlType.Window",
        (int)UIA_ControlTypeIds.UIA_PaneControlTypeId => "ControlType.Pane",
        (int)UIA_ControlTypeIds.UIA_HeaderControlTypeId => "ControlType.Header",
        (int)UIA_ControlTypeIds.UIA_HeaderItemControlTypeId => "ControlType.HeaderItem",
        (int)UIA_ControlTypeIds.UIA_TableControlTypeId => "ControlType.Table",
        (int)UIA_ControlTypeIds.UIA_TitleBarControlTypeId => "ControlType.TitleBar",
        (int)UIA_ControlTypeIds.UIA_SeparatorControlTypeId => "ControlType.Separator",
        // Default to the control type id if no match is found.
        _ => $"ControlType.{controlTypeId}",
      };
    }

    /// <summary>
    /// Converts edge coordinates to position and size; for example, left 10, top 20, right 110,
    /// bottom 70 gives a rectangle at (10, 20) that is 100 wide and 50 high.
    /// </summary>
    private Rectangle ConvertRect(tagRECT rect)
    {
      return new Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
    }

    /// <summary>
    /// Recursively adds each child of element under elementModel, one level deeper each time.
    /// containerModel is passed down unchanged, so all descendants share one TopLevelReferenceId.
    /// </summary>
    private void WalkThroughTree(ISet<string> controlNames, ControlModel containerModel, IUIAutomationElement element, ControlModel elementModel, int depth, ref int nextId)
    {
      // The raw view walker visits every element, not just those in the control or content views.
      var child = mComUIAutomationProvider.GetAutomationObject().RawViewWalker.GetFirstChildElement(element);
      while (child != null)
      {
        // The model is built before the type filter, so a skipped item still uses up a reference
        // id and a name, and the ids in the output can have gaps.
        var childModel = CreateModel(controlNames, containerModel, child, depth, ref nextId);
        if (!mUnsupportedTypes.Contains(childModel.ControlType))
        {
          elementModel.ChildControls.Add(childModel);
          WalkThroughTree(controlNames, containerModel, child, childModel, depth + 1, ref nextId);
        }

        // Moves to the next sibling whether or not the current child was kept, so one unsupported
        // item doesn't stop its siblings from being processed.
        child = mComUIAutomationProvider.GetAutomationObject().RawViewWalker.GetNextSiblingElement(child);
      }
    }
  }
}
