/*
 * Wraps one UI Automation element as a virtual control that the remoting layer addresses by
 * IpcUri. The constructor gives each wrapper a process-wide unique object id from a locked static
 * counter, and the dialog monitor may replace the default target type name; subclasses narrow that
 * name further by overriding VirtualTargetTypeName. Geometry, text, focus and click requests are
 * answered from the element's Current properties and patterns on every call, with nothing cached.
 * Child discovery walks the control view and records each returned child's runtime id, so later
 * calls yield only new controls. It also flattens any levels that the containing dialog target
 * asks to skip.
 */
#nullable disable
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.Linq;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.Remoting;
using System;
using System.Collections.Generic;
using System.Drawing;
using RaltaRix.Virtual.Interfaces;

namespace Torrovio.UIAutomation.ControlWrappers
{
   /// <summary>
   /// Base class for every element-specific wrapper; the subclasses add a static CanWrapElement
   /// test and override the target type name where they need a fixed one.
   /// </summary>
   public class UIAutomationControlWrapper : IVirtualControl, IVirtualInterfaceMetadata
   {
      /// <summary>
      /// Shared by every wrapper in the process, so each IpcUri gets a distinct object id no matter
      /// which thread builds the wrapper; the first id handed out is 1.
      /// </summary>
      protected static object sLock = new Object();
      protected static ulong sNextObjectId = 1UL;

      const string NATIVE_VERSION = "1.0.0.0";
      /// <summary>
      /// Both ids are fixed in every IpcUri this class builds, so two wrappers' uris differ only by
      /// process id and object id.
      /// </summary>
      const ulong BROKER_ID = 1UL;
      const ulong TRANSLATOR_ID = 10000UL;
      /// <summary>
      /// Handed on to every child wrapper created during discovery, so the whole tree of wrappers
      /// consults the same monitor.
      /// </summary>
      private UIAutomationDialogMonitor mDialogMonitor = null;

      //Center Object
      public UIAutomationClient.IUIAutomationElement NativeElement { get; }
      protected IpcUri mUri;
      protected IpcUri mParentUri;

      //The delegates for a control's events are located in RaltaRix.Virtual.Interfaces.
      //To subscribe to a control's event, register a function within this class to the control's event delegate.

      //Virtual Target Type Name
      // The default control virtual target type, used if UI Automation is unable to specify a type.
      private const string DEFAULT_BASE_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl";
      /// <summary>
      /// Starts as the generic control type, and the constructor may replace it with the dialog
      /// monitor's alternate name. The dialog wrapper may then replace it with a custom type. The
      /// label, radio button and text box wrappers override the property and never read this field.
      /// </summary>
      protected string mTargetTypeName = DEFAULT_BASE_TARGET_TYPE_NAME;
      public virtual string VirtualTargetTypeName
      {
         get
         {
            return mTargetTypeName;
         }
      }

      //Factory Methods
      internal UIAutomationControlWrapper(UIAutomationClient.IUIAutomationElement element, IpcUri parentUri, UIAutomationDialogMonitor dialogMonitor, global::RaltaRix.Adapters.Windows.IWindowsAdapter adapter)
      {
         // An element is required because the uri and every later property read come from it.
         if (element == null)
            throw new ArgumentNullException("element");

         NativeElement = element;
         mParentUri = parentUri;
         mDialogMonitor = dialogMonitor;
         // The process id is read from the element itself, so the uri records which process owns
         // the control. Reading NextObjectId advances the shared counter once for each wrapper
         // built.
         mUri = new IpcUri(
            (ulong)NativeElement.CurrentProcessId,
            BROKER_ID,
            TRANSLATOR_ID,
            NextObjectId);

         // The monitor is called unconditionally, so dialogMonitor must not be null; a null result
         // keeps the default type name.
         string alternateTargetType = mDialogMonitor.GetAlternateTargetTypeName(element);
         if (alternateTargetType != null)
         {
            mTargetTypeName = alternateTargetType;
         }

         // The adapter is kept so that diagnostics can name it and so that child wrappers created
         // during discovery share it.
         this.Adapter = adapter;
      }

      /// <summary>
      /// The base test accepts every element; subclass tests narrow this by control type.
      /// </summary>
      internal static bool CanWrapElement(UIAutomationClient.IUIAutomationElement element)
      {
         //UIAutomation can inspect all controls.  However, wrapper classes may override the CanWrap method.
         return true;
      }

      // Clicks the element through the first supported pattern: invoke, expand, select or toggle.
      internal static void ClickControl(UIAutomationClient.IUIAutomationElement element)
      {
         var invokePattern = element.GetCurrentPattern(10000) as UIAutomationClient.IUIAutomationInvokePattern;  //UIA_InvokePatternId
         if (invokePattern != null)
         {
            invokePattern.Invoke();
            return;
         }
         // This path only ever expands an element, never collapses it.
         var expandCollapsePattern = element.GetCurrentPattern(10005) as UIAutomationClient.IUIAutomationExpandCollapsePattern;  //UIA_ExpandCollapsePatternId
         if (expandCollapsePattern != null)
         {
            expandCollapsePattern.Expand();
            return;
         }
         var selectionItemPattern = element.GetCurrentPattern(10010) as UIAutomationClient.IUIAutomationSelectionItemPattern;  //UIA_SelectionItemPatternId
         if (selectionItemPattern != null)
         {
            selectionItemPattern.Select();
            return;
         }
         // If none of the four patterns is supported, the method returns without clicking and
         // without raising an error.
         var togglePattern = element.GetCurrentPattern(10015) as UIAutomationClient.IUIAutomationTogglePattern;  //UIA_TogglePatternId
         if (togglePattern != null)
         {
            togglePattern.Toggle();
         }
      }

      //Factory Product
      public string NativeTypeName
      {
         get
         {
            // The localized control type changes with the UI language, so this string is not
            // stable across machines set up differently.
            return NativeElement.CurrentLocalizedControlType;
         }
      }
      public string NativeVersion
      {
         get
         {
            // The same constant is reported for every wrapped element, whatever its application.
            return NATIVE_VERSION;
         }
      }
      public Torrovio.Remoting.IpcUri Uri
      {
         get
         {
            return mUri;
         }
      }
      public Torrovio.Remoting.IpcUri ParentUri
      {
         get
         {
            return mParentUri;
         }
      }

      public ITarget Target { get; set; }

      public event VirtualTorrovioIdChangedEventDelegate TorrovioIdChanged;
      public event VirtualDiscoveredEventDelegate DiscoveredEventFired;
      public event VirtualEventDelegate HierarchyModified;
      public event VirtualEventDelegate Click;
      public event VirtualEventDelegate Clicking;
      public event VirtualEventDelegate DoubleClick;
      public event VirtualEventDelegate DoubleClicking;
      public event VirtualEventDelegate RightClick;
      public event VirtualEventDelegate RightClicking;
      public event VirtualMouseEventDelegate MouseUp;
      public event VirtualMouseEventDelegate MouseDown;
      public event VirtualKeyEventDelegate KeyDown;
      public event VirtualKeyEventDelegate KeyUp;
      public event VirtualKeyPressEventDelegate KeyPress;
      public event VirtualEventDelegate EnabledChanged;
      public event VirtualEventDelegate GotFocus;
      public event VirtualEventDelegate LostFocus;
      public event VirtualEventDelegate TextChanged;
      public event VirtualEventDelegate VisibleChanged;
      public event VirtualEventDelegate Hidden;
      public event VirtualEventDelegate Shown;
      public event VirtualCutCopyPasteEventDelegate Cut;
      public event VirtualCutCopyPasteEventDelegate Copy;
      public event VirtualCutCopyPasteEventDelegate Paste;

      public string GetMembersJson(ref ObjectUri o,
                                       bool properties,
                                       bool methods,
                                       bool events)
      {
         throw new NotImplementedException();
      }
      public string GetMembersJsonByType(ref ObjectUri o,
                                       string typeName,
                                       bool properties,
                                       bool methods,
                                       bool events)
      {
         throw new NotImplementedException();
      }

      public string GetNativeType(ref ObjectUri o)
      {
         return this.NativeTypeName;
      }
      public string GetNativeVersion(ref ObjectUri o)
      {
         return this.NativeVersion;
      }

      public string GetIndexValue(ref ObjectUri o,
                                 ulong handle,
                                 string indexerParamsJson)
      {
         throw new NotImplementedException();
      }

      public void SubscribeToEvent(ref ObjectUri o,
                                 ulong handle,
                                 string eventName)
      {
         throw new NotImplementedException();
      }
      public void UnsubscribeFromEvent(ref ObjectUri o,
                                       ulong handle,
                                       string eventName)
      {
         throw new NotImplementedException();
      }

      public string GetProperty(ref ObjectUri o,
                              ulong handle,
                              string propertyName)
      {
         throw new NotImplementedException();
      }
      public string GetStaticProperty(ref ObjectUri o,
                           string typeName,
                           string propertyName)
      {
         throw new NotImplementedException();
      }

      public string SetProperty(ref ObjectUri o,
                                       ulong handle,
                                       string propertyName,
                                       string valueJson)
      {
         throw new NotImplementedException();
      }
      public string SetStaticProperty(ref ObjectUri o,
                              string typeName,
                              string propertyName,
                              string valueJson)
      {
         throw new NotImplementedException();
      }

      public string InvokeMethod(ref ObjectUri o,
                                       ulong handle,
                                       string methodName,
                                       string paramsJson)
      {
         throw new NotImplementedException();
      }
      public string InvokeStaticMethod(ref ObjectUri o,
                              string typeName,
                              string methodName,
                              string paramsJson)
      {
         throw new NotImplementedException();
      }

      public string CreateRemoteInstance(ref ObjectUri o,
                                       string methodName,
                                       string paramsJson)
      {
         throw new NotImplementedException();
      }

      public void DereferenceObject(ref ObjectUri o,
                                       ulong handle)
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// These capability answers are fixed for the class and do not depend on the wrapped element.
      /// </summary>
      public bool GetNativeSupportsScreenRectangle(ref ObjectUri o)
      {
         return true;
      }
      public bool GetCanActivateTopLevelForm(ref ObjectUri o)
      {
         return true;
      }
      public bool GetSupportsDirectHighlighting(ref ObjectUri o)
      {
         return true;
      }
      public bool GetSupportsGetControlAtPoint(ref ObjectUri o)
      {
         return false;
      }
      public bool GetSupportsDynamicTargetDiscovery(ref ObjectUri o)
      {
         return true;
      }
      public bool GetXrayInUse(ref ObjectUri o)
      {
         return false;
      }
      public string GetXrayContainerUniqueIdentifier(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public string GetXrayContainerUniqueIdentifierNativePropertyName(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public string GetXrayRelativePositions(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public string GetXrayAttributePath(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }

      public void Attach(ref ObjectUri o)
      {
      }
      public void Detach(ref ObjectUri o)
      {
      }

      /// <summary>
      /// Virtual so that the label wrapper and the dialog wrapper can build their own text or id,
      /// while callers still go through the same entry point.
      /// </summary>
      public virtual string GetName(ref ObjectUri o)
      {
         return NativeElement.CurrentName;
      }
      public virtual string GetId(ref ObjectUri o)
      {
         return NativeElement.CurrentAutomationId;
      }
      public int GetTorrovioId(ref ObjectUri o)
      {
         return 0;
      }
      public string GetXrayGuid(ref ObjectUri o)
      {
         return String.Empty;
      }
      public string GetPropertyValues(ref ObjectUri o)
      {
         return String.Empty;
      }
      public string GetVirtualClassName(ref ObjectUri o)
      {
         // The class name is often empty for UI Automation elements that have no native window
         // class. In that case the name is derived from the control type id, so callers always get
         // something to classify the element by.
         string className = NativeElement.CurrentClassName;
         if (String.IsNullOrEmpty(className))
            className = UIAutomationUtilities.GetControlTypeNameFromId(NativeElement);
         return className;
      }

      public virtual string GetText(ref ObjectUri o)
      {
         // Virtual because the label wrapper returns the element name instead of this text lookup.
         return UIAutomationUtilities.GetText(this.NativeElement);
      }
      public void SetText(ref ObjectUri o, String value)
      {
         UIAutomationUtilities.SetText(NativeElement, value);
      }

      public int GetWindowHandle(ref ObjectUri o)
      {
         // IntPtr.ToInt32 throws OverflowException in a 64-bit process when the handle value does
         // not fit in 32 bits.
         return UIAutomationUtilities.GetElementNativeHandle(NativeElement).ToInt32();
      }

      public Rectangle GetBounds(ref ObjectUri o)
      {
         // The bounding rectangle is re-read on every call, so a moved or resized element reports
         // its current place.
         var bounds = NativeElement.CurrentBoundingRectangle;
         // Width and height count both edge pixels. For example, left 10 and right 109 give a
         // width of 100, and top 20 and bottom 49 give a height of 30.
         return new Rectangle(bounds.left,
                              bounds.top,
                              bounds.right - bounds.left + 1,
                              bounds.bottom - bounds.top + 1);
      }
      public void SetBounds(ref ObjectUri o, ref Rectangle value)
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Client and screen rectangles are both the element's bounding rectangle, which UI
      /// Automation reports in screen coordinates.
      /// </summary>
      public Rectangle GetClientRectangle(ref ObjectUri o)
      {
         return this.GetBounds(ref o);
      }
      public Rectangle GetScreenRectangle(ref ObjectUri o)
      {
         return this.GetBounds(ref o);
      }

      public int GetTop(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Top;
      }
      public void SetTop(ref ObjectUri o, int value)
      {
         throw new NotImplementedException();
      }
      /// <summary>
      /// Rectangle.Bottom is Top plus Height, so with top 20 and bottom 49 from the element this
      /// returns 50.
      /// </summary>
      public int GetBottom(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Bottom;
      }

      public int GetLeft(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Left;
      }
      public void SetLeft(ref ObjectUri o, int value)
      {
         throw new NotImplementedException();
      }
      /// <summary>
      /// Rectangle.Right is Left plus Width, so with left 10 and right 109 from the element this
      /// returns 110.
      /// </summary>
      public int GetRight(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Right;
      }

      public int GetHeight(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Height;
      }
      public void SetHeight(ref ObjectUri o, int value)
      {
         throw new NotImplementedException();
      }
      public int GetWidth(ref ObjectUri o)
      {
         return this.GetBounds(ref o).Width;
      }
      public void SetWidth(ref ObjectUri o, int value)
      {
         throw new NotImplementedException();
      }

      public bool GetVisible(ref ObjectUri o)
      {
         // Every wrapped element reports itself visible, whatever the element's own state.
         return true;
      }
      public void SetVisible(ref ObjectUri o, bool value)
      {
         throw new NotImplementedException();
      }
      public bool GetEnabled(ref ObjectUri o)
      {
         // The COM property is an integer flag, so any nonzero value counts as enabled.
         return NativeElement.CurrentIsEnabled != 0;
      }
      public void SetEnabled(ref ObjectUri o, bool value)
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Virtual so that wrapper subclasses can replace how children are discovered.
      /// </summary>
      public virtual IVirtualControl[] GetUntrackedChildControls(ref ObjectUri o)
      {
         const string OPERATION_NAME = "UIAutomationControlWrapper.GetUntrackedChildControls";
         
         // Get the dialog target containing this element.
         VirtualDialogTarget myDialogTarget = GetContainingDialogTarget();
         // The recursive walk needs the dialog target to decide which levels to skip, so this
         // method fails outright when this control's target chain holds no dialog target.
         if (myDialogTarget == null)
         {
            var msg = "No dialogTarget found, cannot continue.";
            Diagnostic.TraceError(TraceCategory.ADAPTERS, (IComponent)Adapter, $"{OPERATION_NAME} : {msg}");
            throw new ApplicationException(msg);
         }
         // This wrapper's own uri is passed as the parent uri for all results, including children
         // lifted up from skipped levels.
         var v = GetUntrackedChildControlsRecursive(this.Uri, myDialogTarget);
         // Callers get null instead of an empty array when no new children were found.
         return v.Count > 0 ? v.ToArray() : null;
      }

      public IVirtualControl[] GetControlAtPointWithMissingAncestry(ref ObjectUri o,
                                    int x,
                                    int y,
                                    bool includeNestedControls)
      {
         throw new NotImplementedException();
      }
      public IVirtualControl GetControlAtPoint(ref ObjectUri o,
                                    int x,
                                    int y)
      {
         throw new NotImplementedException();
      }

      public void Highlight(ref ObjectUri o)
      {
         // The rectangle is taken from the element at the moment of the call.
         Highlighter.Highlight(GetBounds(ref o));
      }
      public void Highlight(ref ObjectUri o, bool unHighlightPrevious)
      {
         this.Highlight(ref o);
      }
      public void UnHighlight(ref ObjectUri o)
      {
         Highlighter.Unhighlight();
      }

      public bool GetFocused(ref ObjectUri o)
      {
         // The COM flag is an integer; any nonzero value means the element has keyboard focus.
         return NativeElement.CurrentHasKeyboardFocus != 0;
      }
      public virtual void Activate(ref ObjectUri o)
      {
         // Virtual because the dialog wrapper brings its native window to the foreground instead
         // of setting focus.
         NativeElement.SetFocus();
      }
      public void Focus(ref ObjectUri o)
      {
         NativeElement.SetFocus();
      }
      public string GetFileReferences(ref ObjectUri o)
      {
         return string.Empty;
      }
      public string GetTextBuffer(ref ObjectUri o, int bufferSize)
      {
         throw new NotImplementedException();
      }
      public void Hide(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }

      public void PerformClick(ref ObjectUri o)
      {
         // Uses the same pattern order as the static ClickControl, so an element with no supported
         // pattern is silently left as it is.
         ClickControl(NativeElement);
      }
      public void PerformClickXY(ref ObjectUri o,
                       int x,
                       int y)
      {
         this.PerformClick(ref o);
      }
      public void PerformDoubleClick(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void PerformDoubleClickXY(ref ObjectUri o,
                                       int x,
                                       int y)
      {
         throw new NotImplementedException();
      }
      public void PerformRightClick(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void PerformRightClickXY(ref ObjectUri o,
                                       int x,
                                       int y)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousClick(ref ObjectUri o,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousClickXY(ref ObjectUri o,
                                       int x,
                                       int y,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousDoubleClick(ref ObjectUri o,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousDoubleClickXY(ref ObjectUri o,
                                       int x,
                                       int y,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousRightClick(ref ObjectUri o,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public bool PerformSynchronousRightClickXY(ref ObjectUri o,
                                       int x,
                                       int y,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public void SendKeys(ref ObjectUri o,
                                       string keys,
                                       string semaphore)
      {
         throw new NotImplementedException();
      }
      public void Show(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void ShowContextMenu(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }
      public void ShowContextMenuXY(ref ObjectUri o,
                                       int x,
                                       int y)
      {
         throw new NotImplementedException();
      }

      public ObjectUri[] GetLabels(ref ObjectUri o,
                                    ObjectUri[] peers,
                                    LocationMode mode,
                                    int tolerance)
      {
         throw new NotImplementedException();
      }
      public bool GetIsXrayClone(ref ObjectUri o)
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// The lock makes the read and the post-increment one step, so two threads never receive the
      /// same id. Each read returns the current value and leaves the next one ready, e.g. 1 and
      /// then 2.
      /// </summary>
      private static ulong NextObjectId
      {
         get
         {
            lock (sLock)
            {
               return sNextObjectId++;
            }
         }
      }

      #region Protected Fields
      // The adapter that owns this control
      protected global::RaltaRix.Adapters.Windows.IWindowsAdapter Adapter { get; set; }
      #endregion Protected Fields

      #region Private and Protected Methods

      // Searches up the target hierarchy until a VirtualDialogTarget is encountered.  Null if the current
      // control is not part of a dialog.
      private VirtualDialogTarget GetContainingDialogTarget ()
      {
         // The walk starts at this control's own target, so a control whose own target is a dialog
         // target returns that target. A null Target gives null straight away.
         VirtualDialogTarget dialogTarget = null;
         ITarget currTarget = this.Target;
         while (currTarget != null)
         {
            var virtDialogTarget = currTarget as VirtualDialogTarget;
            if (virtDialogTarget != null)
            {
               dialogTarget = virtDialogTarget;
               break;
            }
            currTarget = currTarget.ParentTarget;
         }
         return dialogTarget;
      }

      /// <summary>
      /// Wraps this element's direct control-view children and returns them, except those already
      /// returned by this wrapper or owned by another process. A child whose level the dialog
      /// target skips is replaced by its own untracked children, found by the same walk.
      /// </summary>
      private List<IVirtualControl> GetUntrackedChildControlsRecursive (IpcUri ancestorUri, VirtualDialogTarget dialogTarget)
      {
         const string OPERATION_NAME = "UIAutomationControlWrapper.GetUntrackedChildControlsRecursive";

         // Also guards the recursive calls, which pass the same dialog target down.
         if (dialogTarget == null)
         {
            throw new ArgumentNullException(OPERATION_NAME + " : No dialog target provided, cannot find child controls.");
         }

         List<IVirtualControl> virtualChildren = new List<IVirtualControl>();

         // The control view walker leaves out elements that UI Automation marks as not controls,
         // so those are never wrapped.
         UIAutomationClient.IUIAutomationElement currentChild = UIAutomationUtilities.UIAutomation.ControlViewWalker.GetFirstChildElement(NativeElement);

         while (currentChild != null)
         {
            // The lock covers the check, the add and the wrapper creation for each child, so
            // concurrent calls on the same wrapper cannot both add one child.
            lock (mTrackedChildrenByRuntimeId)
            {
               // Have we added this control before?  If yes, don't add it in again.
               // For now, not allowing cross-process controls though this may not actually be necessary.
               string childRuntimeId = UIAutomationUtilities.RuntimeIdToString(currentChild.GetRuntimeId());
               // The process test compares with the process id stored in this wrapper's uri, which
               // the constructor took from this element.
               if (!mTrackedChildrenByRuntimeId.Contains(childRuntimeId) && currentChild.CurrentProcessId == (int)this.mUri.ProcessId)
               {
                  // The id is recorded before the child is wrapped or descended into, so a
                  // repeated runtime id later in the walk is skipped.
                  mTrackedChildrenByRuntimeId.Add(childRuntimeId);
                  // Every child wrapper, at any depth, is given the ancestor uri passed in rather
                  // than its direct parent's uri.
                  var childWrapper = UIAutomationWrapperFactory.GetVirtualInterfaceForElement(currentChild, ancestorUri, mDialogMonitor, this.Adapter);
                  // When the dialog target skips this child's level, the child itself is left out
                  // and its descendants are spliced in its place. Those descendants are recorded
                  // in the child wrapper's own tracking list, not in this one.
                  if (dialogTarget.SkipHierarchyLevel(childWrapper))
                  {
                     virtualChildren.AddRange(childWrapper.GetUntrackedChildControlsRecursive(ancestorUri, dialogTarget));
                  }
                  else
                  {
                     virtualChildren.Add(childWrapper);
                  }
               }
               // The walk moves to the next sibling even when the current child was skipped as
               // tracked or out of process, so one skipped child does not stop the loop.
               try
               {
                  currentChild = UIAutomationUtilities.UIAutomation.ControlViewWalker.GetNextSiblingElement(currentChild);
               }
               catch  //embedded COM exceptions wrapped with invalid data on VS2005.
               { currentChild = null; }
            }
         }
         // If the sibling step fails, the list holds the children gathered before the failure.
         return virtualChildren;
      }
      #endregion Private and Protected Methods

      #region Protected Fields

      /// <summary>
      /// Runtime ids are kept per wrapper as strings. Entries are only ever added in this code, so
      /// a second call on the same wrapper returns only children that have appeared since the
      /// first.
      /// </summary>
      protected List<string> mTrackedChildrenByRuntimeId = new List<string>();
      #endregion Protected Fields
   }
}
