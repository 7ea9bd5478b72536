/*
 * Wraps one MSHTML element as an adapter target, exposing its DOM properties, tree navigation,
 * geometry, attributes and events to the rest of the adapter framework. Initialize captures the
 * native IHTMLElement. The version 2, version 3 and DOM node interfaces are cast from it lazily
 * and cached until Dispose drops them. Methods that read the DOM check Process.InvokeRequired and,
 * when it is set, re-enter themselves through Process.Invoke with a cached delegate, so the native
 * call runs on the thread the process expects. Public events are stored under static keys. Focus,
 * visibility and text-change events are derived from private native handlers that are attached on
 * the first subscription and detached when a reference count drops back to zero.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Collections;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Wrappers;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase;
using Point=System.Drawing.Point;

#endregion

namespace RaltaRix.Adapters.Web
{
  /// <summary>
  /// An HTML element in a web page.
  /// </summary>
  [Designer("RaltaRix.Adapters.Web.Design.HtmlElementDesigner, RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner, RaltaRix.Adapters.Design")]
  [TargetDescription(0, "Tag Name", "TagName")]
  [TargetDescription(1, "Text", "InnerText")]
  [ToolboxBitmap(typeof(HtmlElement), "Panel.bmp")]
  [ToolboxItem(false)]
  public class HtmlElement : HtmlObject, ITargetProvider, IControlTarget, ICommonWebTarget
  {
    //---------------------------------------------------------------------------
    #region Member Vars, Constants, and Type Definitions
    //---------------------------------------------------------------------------

    /// <summary>
    /// Id attribute.
    /// </summary>
    private const string ID_ATTRIB = "id";

    /// <summary>
    /// ClassName attribute.
    /// </summary>
    private const string CLASS_ATTRIB = "className";

    /// <summary>
    /// This static member contains the names of HTML events.
    /// </summary>
    protected static readonly HtmlObjectEventKey ClickEvent = new HtmlObjectEventKey(HtmlEvent.onclick);
    protected static readonly HtmlObjectEventKey DoubleClickEvent = new HtmlObjectEventKey(HtmlEvent.ondblclick);
    protected static readonly HtmlObjectEventKey KeyDownEvent = new HtmlObjectEventKey(HtmlEvent.onkeydown);
    protected static readonly HtmlObjectEventKey KeyPressEvent = new HtmlObjectEventKey(HtmlEvent.onkeypress);
    protected static readonly HtmlObjectEventKey KeyUpEvent = new HtmlObjectEventKey(HtmlEvent.onkeyup);
    protected static readonly HtmlObjectEventKey MouseEnterEvent = new HtmlObjectEventKey(HtmlEvent.onmouseenter);
    protected static readonly HtmlObjectEventKey MouseLeaveEvent = new HtmlObjectEventKey(HtmlEvent.onmouseleave);
    protected static readonly HtmlObjectEventKey MouseOverEvent = new HtmlObjectEventKey(HtmlEvent.onmouseover);
    protected static readonly HtmlObjectEventKey MouseMoveEvent = new HtmlObjectEventKey(HtmlEvent.onmousemove);
    protected static readonly HtmlObjectEventKey MouseUpEvent = new HtmlObjectEventKey(HtmlEvent.onmouseup);
    protected static readonly HtmlObjectEventKey MouseDownEvent = new HtmlObjectEventKey(HtmlEvent.onmousedown);
    protected static readonly HtmlObjectEventKey DragStartEvent = new HtmlObjectEventKey(HtmlEvent.ondragstart);
    /// <summary>
    /// Focusing and LosingFocus are bound to onfocusin and onfocusout. These are separate from the
    /// onfocus and onblur keys used internally to drive GotFocus, LostFocus and UserModified.
    /// </summary>
    protected static readonly HtmlObjectEventKey FocusingEvent = new HtmlObjectEventKey(HtmlEvent.onfocusin);
    protected static readonly HtmlObjectEventKey LosingFocusEvent = new HtmlObjectEventKey(HtmlEvent.onfocusout);
    protected static readonly HtmlObjectEventKey DragEvent = new HtmlObjectEventKey(HtmlEvent.ondrag);
    protected static readonly HtmlObjectEventKey DragEndEvent = new HtmlObjectEventKey(HtmlEvent.ondragend);
    protected static readonly HtmlObjectEventKey DragEnterEvent = new HtmlObjectEventKey(HtmlEvent.ondragenter);
    protected static readonly HtmlObjectEventKey DragOverEvent = new HtmlObjectEventKey(HtmlEvent.ondragover);
    protected static readonly HtmlObjectEventKey DragLeaveEvent = new HtmlObjectEventKey(HtmlEvent.ondragleave);
    protected static readonly HtmlObjectEventKey DropEvent = new HtmlObjectEventKey(HtmlEvent.ondrop);
    protected static readonly HtmlObjectEventKey CutEvent = new HtmlObjectEventKey(HtmlEvent.oncut);
    protected static readonly HtmlObjectEventKey CopyEvent = new HtmlObjectEventKey(HtmlEvent.oncopy);
    protected static readonly HtmlObjectEventKey PasteEvent = new HtmlObjectEventKey(HtmlEvent.onpaste);
    protected static readonly HtmlObjectEventKey ContextMenuEvent = new HtmlObjectEventKey(HtmlEvent.oncontextmenu);
    protected static readonly HtmlObjectEventKey SubmitEvent = new HtmlObjectEventKey(HtmlEvent.onsubmit);
    protected static readonly HtmlObjectEventKey ResetEvent = new HtmlObjectEventKey(HtmlEvent.onreset);
    /// <summary>
    /// Besides any native onchange binding, this key is also raised directly by
    /// InternalPropertyChangeHandler whenever the innerText property changes. TextChanged
    /// subscribers therefore hear programmatic text changes as well.
    /// </summary>
    protected static readonly HtmlObjectEventKey ChangeEvent = new HtmlObjectEventKey(HtmlEvent.onchange);
    protected static readonly HtmlObjectEventKey SelectedIndexChangeEvent = new HtmlObjectEventKey(HtmlEvent.onchange);

    /// <summary>
    /// These keys back the private InternalPropertyChange, InternalGotFocus and InternalLostFocus
    /// events. They are subscribed only through the counting Register/Unregister methods, which
    /// turn native property-change, focus and blur notifications into the public events below.
    /// </summary>
    protected static readonly HtmlObjectEventKey InternalPropertyChangeEvent = new HtmlObjectEventKey(HtmlEvent.onpropertychange);
    protected static readonly HtmlObjectEventKey InternalGotFocusEvent = new HtmlObjectEventKey(HtmlEvent.onfocus);
    protected static readonly HtmlObjectEventKey InternalLostFocusEvent = new HtmlObjectEventKey(HtmlEvent.onblur);

    /// <summary>
    /// This static member contains the names of various object properties for raising targeted events.
    /// </summary>
    protected static readonly object VisibleChangedEvent = new object();
    /// <summary>
    /// These plain object keys carry no native event name. Their events are raised by this class
    /// through FireEvent from the internal handlers, not by a browser event of the same name.
    /// </summary>
    protected static readonly object ShownEvent = new object();
    protected static readonly object HiddenEvent = new object();
    protected static readonly object InnerTextChangedEvent = new object();
    protected static readonly object InnerHtmlChangedEvent = new object();
    protected static readonly object GotFocusEvent = new object();
    protected static readonly object LostFocusEvent = new object();
    /// <summary>
    /// Raised only through OnUserModified, which InternalLostFocusHandler calls when the value
    /// changed between focus and blur.
    /// </summary>
    protected static readonly object UserModifiedEvent = new object();

    /// <summary>
    /// The get targets use element id warning message. Used when UseElementId is true.
    /// </summary>
    public static readonly string GetTargetsUseElementIdWarning = "UseElementId is enabled for this web control, so the list of targets below may not be complete.";
    
    /// <summary>
    /// This delegate is used by the InsertAdjacentElement method. 
    /// </summary>
    /// <param name="orient">One of the <see cref="HtmlElementInsertionOrientation"/> values indicating the orientation of the element being inserted.</param>
    /// <param name="newElement">The element being inserted.</param>
    protected delegate HtmlElement InsertAdjacentElementDelegate(HtmlElementInsertionOrientation orient, HtmlElement newElement); 

    //---------------------------------------------------------------------------
    #endregion

    //---------------------------------------------------------------------------
    #region Public Event Declarations
    //---------------------------------------------------------------------------

    /// <summary>
    /// This event handler is raised when the element has been clicked.
    /// </summary>
    public virtual event System.EventHandler Click {
      // AddEventHandler and RemoveEventHandler keep handlers under the static key. FireEvent later
      // uses the same key to find them, so every event with its own key keeps its own handler
      // list.
      add {AddEventHandler(ClickEvent, value);}
      remove {RemoveEventHandler(ClickEvent, value);}
    }

    /// <summary>
    /// The event handler is raised when the element has been double clicked.
    /// </summary> 
    public virtual event EventHandler DoubleClick {
      add {AddEventHandler(DoubleClickEvent, value);}
      remove {RemoveEventHandler(DoubleClickEvent, value);}
    }

    /// <summary>
    /// The event handler is raised when a user holds down the keyboard.
    /// </summary> 
    public virtual event KeyEventHandler KeyDown {
      // KeyDown and KeyUp use the WinForms KeyEventHandler signature rather than
      // HtmlElementEventHandler. Handlers must therefore match that delegate type.
      add {AddEventHandler(KeyDownEvent, value);}
      remove {RemoveEventHandler(KeyDownEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the user presses one or more keys on the keyboard.
    /// </summary>
    public virtual event KeyPressEventHandler KeyPress {
    add {AddEventHandler(KeyPressEvent, value);}
      remove {RemoveEventHandler(KeyPressEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when a key has been released on the keyboard.
    /// </summary>
    public virtual event KeyEventHandler KeyUp {
      add {AddEventHandler(KeyUpEvent, value);}
      remove {RemoveEventHandler(KeyUpEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse has entered the boundaries of the element.
    /// </summary>
    /// <seealso cref="HtmlEvent.onmouseenter"/>
    public virtual event HtmlElementEventHandler MouseEnter {
    add {AddEventHandler(MouseEnterEvent, value);}
      remove {RemoveEventHandler(MouseEnterEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse has exited the boundaries of the element.
    /// </summary>
    public virtual event HtmlElementEventHandler MouseLeave {
      add {AddEventHandler(MouseLeaveEvent, value);}
      remove {RemoveEventHandler(MouseLeaveEvent, value);}
    }

    /// <summary>
    /// This event handler is raised repeatedly as the user moves the mouse pointer across the surface of the element.
    /// </summary>
    /// <seealso cref="HtmlEvent.onmouseover"/>
    public virtual event HtmlElementEventHandler MouseOver {
      add {AddEventHandler(MouseOverEvent, value);}
      remove {RemoveEventHandler(MouseOverEvent, value);}
    }

    /// <summary>
    /// This event handler is raised as the user moves the mouse pointer across the surface of the element.
    /// </summary>
    public virtual event HtmlElementEventHandler MouseMove {
      add {AddEventHandler(MouseMoveEvent, value);}
      remove {RemoveEventHandler(MouseMoveEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse button is released after having been pressed down in the confines of the element.
    /// </summary>
    public virtual event MouseEventHandler MouseUp {
      add {AddEventHandler(MouseUpEvent, value);}
      remove {RemoveEventHandler(MouseUpEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse button has been pressed down in the confines of the element.
    /// </summary>
    public virtual event MouseEventHandler MouseDown {
      add {AddEventHandler(MouseDownEvent, value);}
      remove {RemoveEventHandler(MouseDownEvent, value);}
    }

    /// <summary>
    /// @internal
    /// This event handler is raised internally by this class so we can actually knows
    /// when its value has changed.
    /// </summary>
    private event HtmlElementEventHandler InternalPropertyChange {
      // Private because its only purpose is to feed InternalPropertyChangeHandler. Outside code
      // subscribes to the derived public events instead, and those keep the registration count.
      add {AddEventHandler(InternalPropertyChangeEvent, value);}
      remove {RemoveEventHandler(InternalPropertyChangeEvent, value);}
    }

    /// <summary>
    /// This event handler is raised internally by this control
    /// when the control gets the input focus of the application.
    /// </summary>
    private event HtmlElementEventHandler InternalGotFocus {
      add {AddEventHandler(InternalGotFocusEvent, value);}
      remove {RemoveEventHandler(InternalGotFocusEvent, value);}
    }

    /// <summary>
    /// This event handler is raised intenrally by this control
    /// when the control loses the input focus of the application.
    /// </summary>
    private event HtmlElementEventHandler InternalLostFocus {
      add {AddEventHandler(InternalLostFocusEvent, value);}
      remove {RemoveEventHandler(InternalLostFocusEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when dragging begins.
    /// </summary>
    public virtual event HtmlElementEventHandler DragStart {
      add {AddEventHandler(DragStartEvent, value);}
      remove {RemoveEventHandler(DragStartEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the control gets the focus.
    /// </summary>
    public virtual event EventHandler GotFocus {
      // Subscribing also bumps the internal got-focus count, so the native onfocus handler stays
      // attached while any GotFocus or UserModified subscriber remains. Removing decrements that
      // count again.
      add {AddEventHandler(GotFocusEvent, value); RegisterInternalGotFocusEvent();} 
      remove {RemoveEventHandler(GotFocusEvent, value); UnregisterInternalGotFocusEvent();} 
    }

    /// <summary>
    /// This event handler is raised when the control loses the focus.
    /// </summary>
    public virtual event EventHandler LostFocus {
      // Mirrors GotFocus for onblur. The shared count with UserModified means the blur handler
      // stays attached until both kinds of subscriber are gone.
      add {AddEventHandler(LostFocusEvent, value); RegisterInternalLostFocusEvent();} 
      remove {RemoveEventHandler(LostFocusEvent, value); UnregisterInternalLostFocusEvent();} 
    }

    /// <summary>
    /// This event handler is raised when the element is about to receive focus.
    /// </summary>
    public virtual event HtmlElementEventHandler Focusing {
      add {AddEventHandler(FocusingEvent, value);}
      remove {RemoveEventHandler(FocusingEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the element is about to lose focus.
    /// </summary>
    public virtual event HtmlElementEventHandler LosingFocus {
      add {AddEventHandler(LosingFocusEvent, value);}
      remove {RemoveEventHandler(LosingFocusEvent, value);}
    }

    /// <summary>
    /// This event handler is raised one or more times during a drag-and-drop operation.
    /// </summary>
    public virtual event HtmlElementEventHandler Drag {
      add {AddEventHandler(DragEvent, value);}
      remove {RemoveEventHandler(DragEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse button is released during a drag-and-drop operation.
    /// </summary>
    public virtual event HtmlElementEventHandler DragEnd {
      add {AddEventHandler(DragEndEvent, value);}
      remove {RemoveEventHandler(DragEndEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when a mouse pointer has entered the boundaries of an element within a drag-and-drop operation.
    /// </summary>
    public virtual event HtmlElementEventHandler DragEnter {
      add {AddEventHandler(DragEnterEvent, value);}
      remove {RemoveEventHandler(DragEnterEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse pointer is moving over an element within a drag-and-drop operation.
    /// </summary>
    public virtual event HtmlElementEventHandler DragOver {
      add {AddEventHandler(DragOverEvent, value);}
      remove {RemoveEventHandler(DragOverEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the mouse pointer has exited the boundaries of the element within a drag-and-drop operation.
    /// </summary>
    public virtual event HtmlElementEventHandler DragLeave {
      add {AddEventHandler(DragLeaveEvent, value);}
      remove {RemoveEventHandler(DragLeaveEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when a data object has been dropped onto the element.
    /// </summary>
    public virtual event HtmlElementEventHandler Drop {
      add {AddEventHandler(DropEvent, value);}
      remove {RemoveEventHandler(DropEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when selection is cut to the clipboard.
    /// </summary>
    public virtual event EventHandler<CutCopyPasteEventArgs> Cut {
      add {AddEventHandler(CutEvent, value);}
      remove {RemoveEventHandler(CutEvent, value);}
    }
    
    /// <summary>
    /// This event handler is raised when selection is copied to the clipboard.
    /// </summary>
    public virtual event EventHandler<CutCopyPasteEventArgs> Copy {
      add {AddEventHandler(CopyEvent, value);}
      remove {RemoveEventHandler(CopyEvent, value);}
    }
    
    /// <summary>
    /// This event handler is raised before data from the clipboard is inserted.
    /// </summary>
    public virtual event EventHandler<CutCopyPasteEventArgs> Paste {
      add {AddEventHandler(PasteEvent, value);}
      remove {RemoveEventHandler(PasteEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the context menu is triggered.
    /// </summary>
    public virtual event HtmlElementEventHandler ContextMenu {
      add {AddEventHandler(ContextMenuEvent, value);}
      remove {RemoveEventHandler(ContextMenuEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the form is submitted.
    /// </summary>
    public virtual event HtmlElementEventHandler FormSubmitted {
      add {AddEventHandler(SubmitEvent, value);}
      remove {RemoveEventHandler(SubmitEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the form is reset.
    /// </summary>
    public virtual event HtmlElementEventHandler FormReset{
      add {AddEventHandler(ResetEvent, value);}
      remove {RemoveEventHandler(ResetEvent, value);}
    }

    /// <summary>
    /// This event handler is raised when the text property changes (user keystrokes).
    /// </summary>
    public virtual event EventHandler TextChanged {
      // TextChanged needs the property-change hook because InternalPropertyChangeHandler fires
      // ChangeEvent when innerText changes. Each add and remove adjusts the shared property-change
      // count.
      add {AddEventHandler(ChangeEvent, value); RegisterInternalPropertyChangeEvent();}
      remove {RemoveEventHandler(ChangeEvent, value); UnregisterInternalPropertyChangeEvent();}
    }

    /// <summary>
    /// This event handler is raised when the user changes the selection in a combo box.
    /// </summary>
    /// <remarks>Raised only if the change was from an actual user interaction.</remarks>
    public virtual event EventHandler SelectedIndexChanged {
      // Uses its own key and no internal registration, so it depends only on the native onchange
      // binding behind SelectedIndexChangeEvent.
      add {AddEventHandler(SelectedIndexChangeEvent, value);}
      remove {RemoveEventHandler(SelectedIndexChangeEvent, value);}
    }

    /// <summary>
    /// This event is raised when the value of the control has been changed by the user. 
    /// </summary>
    /// <remarks>
    /// This event is raised only in the following cases:
    /// <list type="definition">
    ///  <listheader>
    ///    <term>Element</term>
    /// 		<description>Conditions</description>
    ///	  </listheader>
    ///  <item>
    ///    <term>Button</term>
    ///    <description>
    ///    The button was clicked.
    ///    </description>
    ///	  </item>
    ///  <item>
    ///    <term>Check box</term>
    ///    <description>
    ///    The check box value changed as a result of being checked or unchecked.
    ///    </description>
    ///	  </item>
    ///  <item>
    ///    <term>Hyperlink</term>
    ///    <description>
    ///    The hyperlink was clicked.
    ///    </description>
    ///	  </item>
    ///  <item>
    ///    <term>Password edit box</term>
    ///    <description>
    ///    The element has received the focus and the current text in the element is different than the text in the element when it received the focus.
    ///    </description>
    ///	  </item>
    ///  <item>
    ///    <term>Combo box</term>
    ///    <description>
    ///    The application executed the SelectListItem Method and the selection was modified by itself.
    ///    </description>
    ///  </item>
    ///  <item>
    ///    <term>Date selector combo box</term>
    ///    <description>
    ///    The application executed the SelectItem Method and the selection was modified by itself.
    ///    </description>
    ///  </item>
    ///  <item>
    ///    <term>List</term>
    ///    <description>
    ///    The application selected an item using the SelectItem Method and the selection was modified by itself.
    ///    </description>
    ///  </item>
    ///  <item>
    ///    <term>Radio button</term>
    ///	  <description>
    ///    The radio button is toggled and the value is based on either the location of the radio group or the radio button itself.
    ///    If the <see cref="WebAdapter.GlobalRadioButtonCache">WebAdapter.GlobalRadioButtonCache</see> is false, the value is based on the radio button. If it is true, the value is based on the location in the radio group.
    ///		</description>
    ///		</item>
    ///  <item>
    ///    <term>Text area</term>
    ///    <description>
    ///    The element has received the focus and the current text in the element is different than the text in the element when it received the focus.
    ///		</description>
    ///	  </item>
    ///  <item>
    ///    <term>Text box</term>
    ///    <description>
    ///    The element has received the focus and the current text in the element is different than the text in the element when it received the focus.
    ///		</description>
    ///	  </item>
    ///  <item>
    ///    <term>File Selector</term>
    ///    <description>
    ///    A new file is selected.
    ///		</description>
    ///	  </item>
    ///	</list>
    /// </remarks>
    /// <seealso cref="HtmlEvent.onclick"/>
    public event EventHandler UserModified {
      // UserModified needs both hooks. The focus handler snapshots Value into GotFocusValue, and
      // the blur handler compares the current Value with that snapshot before raising this event.
      add {AddEventHandler(UserModifiedEvent, value);RegisterInternalGotFocusEvent();RegisterInternalLostFocusEvent();} 
      remove {RemoveEventHandler(UserModifiedEvent, value);UnregisterInternalGotFocusEvent();UnregisterInternalLostFocusEvent();} 
    }

    #endregion

    //---------------------------------------------------------------------------
    #region Public Properties
    //---------------------------------------------------------------------------

    /// <summary>
    /// The native HTML element interface.
    /// </summary>
    [Browsable(false)]
    public HtmlElementWrapper NativeElement {
      get { 
        if (IsDisposed) {
          throw new ObjectDisposedException(GetType().Name);
        }
        // A new wrapper is built on every access around the cached IHTMLElement. After Dispose the
        // IsDisposed check throws ObjectDisposedException before the wrapper is created.
        return new HtmlElementWrapper(mIHTMLElement); 
      }
    }

    /// <summary>
    /// The native HTML element (version 2) interface.
    /// </summary>
    [Browsable(false)]
    public HtmlElement2Wrapper NativeElement2 {
      get {
        if (IsDisposed) {
          throw new ObjectDisposedException(GetType().Name);
        }
        // Casting the runtime-callable wrapper to another COM interface performs a QueryInterface.
        // The result is cached so later accesses skip the cast, and an element that does not
        // support the interface makes the cast throw InvalidCastException.
        if (mIHTMLElement2 == null) {
          mIHTMLElement2 = (mshtml.IHTMLElement2)mIHTMLElement;
        }
        return new HtmlElement2Wrapper(mIHTMLElement2); 
      }
    }

    /// <summary>
    /// The native HTML element (version 3) interface.
    /// </summary>
    [Browsable(false)]
    public HtmlElement3Wrapper NativeElement3 {
      get {
        if (IsDisposed) {
          throw new ObjectDisposedException(GetType().Name);
        }
        if (mIHTMLElement3 == null) {
          mIHTMLElement3 = (mshtml.IHTMLElement3)mIHTMLElement;
        }
        return new HtmlElement3Wrapper(mIHTMLElement3); 
      }
    }

    /// <summary>
    /// The native HTML element (DOM Node) interface.
    /// </summary>
    [Browsable(false)]
    public mshtml.IHTMLDOMNode NativeDOMNode {
      get {
        if (IsDisposed) {
          throw new ObjectDisposedException(GetType().Name);
        }
        // Same lazy cast-and-cache pattern as NativeElement2, but the raw DOM node interface is
        // returned with no wrapper. Sibling and first-child navigation use it.
        if (mIHTMLDOMNode == null) {
          mIHTMLDOMNode = (mshtml.IHTMLDOMNode)mIHTMLElement;
        }
        return mIHTMLDOMNode;
      }
    }

    /// <summary>
    /// Assigned during got focus to get the element value. Used during lost focus to
    /// determine if the value changed.
    /// </summary>
    protected string GotFocusValyue {
      get {return mGotFocusValue;}
      set {mGotFocusValue = value;}
    }

    /// <summary>
    /// Gets the element collection hash based on the data value.
    /// </summary>
    /// <returns>An <see cref="IDictionary"/> interface backing an element collection hash.</returns>
    /// <remarks>The key/value pairs in this collection are both strings.</remarks>
    protected virtual IDictionary ElementCollectionHash {
      get {
        // Created on first use. In this class the keys are upper-cased, trimmed tag names and the
        // values are HtmlElementCollection instances filled in by GetElementsByTagName. Dispose
        // clears it.
        if (mElementCollectionHash == null) {
          mElementCollectionHash = new Hashtable();
        }
        return mElementCollectionHash;
      }
    }
    /// <summary>
    /// Guards mInternalPropertyChangeRegisterCount, so concurrent subscribes and unsubscribes
    /// cannot attach or detach the native handler twice.
    /// </summary>
    private object mInternalPropertyChangeRegisterLock = new object();

    /// <summary>
    /// The web control associated with this element.
    /// </summary>
    [Browsable(false)]
    public Controls.WebControl WebControl {
      // Returns null when no control is associated or the associated control is not a web control.
      get {return Control as Controls.WebControl;}
    }

    /// <summary>
    /// A collection of all the container elements.
    /// </summary>
    /// <example>
    /// The following example demonstrates how to display an element's source code in the window.
    /// <code lang="c#">
    /// final IExplorer myIExplorer;
    /// myIExplorer = myIExplorer.Attach();
    /// HtmlElementCollection myHtmlElementCollection = myIExplorer.HtmlDocument.HtmlElement.All;
    /// final int length = myHtmlElementCollection.length;
    /// for (int i = 0; i &lt; length; ++i) {
    ///   System.out.println(myHtmlElementCollection.item(i).outerHTML);
    /// }
    /// myIExplorer.HtmlDocument.HtmlElement.HtmlLink.Invoke();
    /// </code>
    /// <code lang="vbnet">
    /// Dim myIExplorer As IExplorer     
    /// myIExplorer = myIExplorer.Attach()      
    /// Dim myHtmlElementCollection As HtmlElementCollection = myIExplorer.HtmlDocument.HtmlElement.All
    /// Dim length As Integer = myHtmlElementCollection.length
    /// Dim i As Integer      
    /// Do While i &lt; length          
    ///   Console.WriteLine(myHtmlElementCollection.item(i).outerHTML)          
    ///   i += 1      
    /// Loop      
    /// myIExplorer.HtmlDocument.HtmlElement.HtmlLink.Invoke()
    /// </code>
    /// </example>
    /// <returns>A <see cref="HtmlElementCollection"/> object containing all of the container elements.</returns>
    /// <seealso cref="HtmlDocument.AllElements"/>
    [Browsable(false)]
    public HtmlElementCollection All {
      get {return GetAll();}
    }

    /// <summary> 
    /// Returns a Boolean value indicating whether the element is capable of having child elements.
    /// </summary>
    /// <returns>Boolean
    /// <p/><b>true</b> if the element can have children.
    /// <p/><b>false</b> if the element or browser does not support this property.
    /// </returns>
    public bool CanHaveChildren {
      // Read through the version 2 interface, so it throws ObjectDisposedException once the
      // element is disposed.
      get {return NativeElement2.canHaveChildren;}
    }

    /// <summary>
    /// Gets the collection of all the child elements.
    /// </summary>
    [Browsable(false)]
    public HtmlElementCollection Children {
      get {return GetChildren();}
    }

    /// <summary>
    /// Gets a rectangle that represents the client area of the specified element.
    /// </summary>
    public Rectangle ClientRectangle {
      // Built from clientLeft, clientTop, clientWidth and clientHeight. The position is relative
      // to the element itself rather than to the page, unlike CalculateRectangle.
      get {return new Rectangle(NativeElement2.clientLeft, NativeElement2.clientTop, NativeElement2.clientWidth, NativeElement2.clientHeight);}
    }

    /// <summary>
    /// @internal
    /// NOTE: This implementation is used for design time property browser - set to hide
    /// because it isn't useful. If you need to access the window programatically, simply
    /// use the Document.Window property instead.
    /// 
    /// Gets a reference to the window that contains the element.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public HtmlWindow Window {
      // Resolved through Document on every access, so it always follows the document's current
      // window.
      get {return Document.Window;}
    }

    /// <summary>
    /// Indicates if the user can interact with the element.
    /// </summary>
    [Description("Indicates if the user can interact with the element.")]
    public bool Enabled {
      // The native property is a disabled flag, so both directions invert it. Setting Enabled to
      // false writes disabled = true.
      get {return !NativeElement3.disabled;}
      set {NativeElement3.disabled = !value;}
    }

    /// <summary>
    /// @internal
    /// Gets the element's first child element.
    /// </summary>
    /// <returns>The first child element.</returns>
    [Browsable(false)]
    protected HtmlElement FirstChild {
      get {return GetFirstChild();}
    }

    /// <summary>
    /// The value of the Id attribute.
    /// </summary>
    [Browsable(true)]
    public override string Id {
      // Read-only here. The id comes straight from the native property, so an element without an
      // id yields whatever the native wrapper returns for an empty id.
      get {return NativeElement.id;}
    }

    /// <summary>
    /// The HTML content of the element not including the opening and closing tag of the element.
    /// </summary>
    /// <value>A string representing the HTML content of the element.</value>
    /// <returns>A string representing the HTML content of the element.</returns>
    [TypeConverter("RaltaRix.Adapters.LongPropertyConverter, RaltaRix.Adapters")]
    public virtual string InnerHtml {
      get {return NativeElement.innerHTML;}
      set {NativeElement.innerHTML = value;}
    }

    /// <summary>
    /// The text between the opening and closing tag.
    /// </summary>
    /// <value>A string representing the text within the existing HTML tag.</value>
    /// <returns>A string representing the text within the existing HTML tag.</returns>
    [TypeConverter("RaltaRix.Adapters.LongPropertyConverter, RaltaRix.Adapters")]
    public virtual string InnerText {
      get {return NativeElement.innerText;}
      set {NativeElement.innerText = value;}
    }

    /// <summary>
    /// Gets the text within the existing HTML tag.
    /// </summary>
    /// <returns>The text within the existing HTML tag.</returns>
    /// <seealso cref="HtmlElement.InnerText"/>
    [TypeConverter("RaltaRix.Adapters.LongPropertyConverter, RaltaRix.Adapters")]
    public override string Text {
      // Text forwards to the virtual InnerText, and Value forwards to Text. A subclass that
      // overrides InnerText therefore changes what Text, Value and the UserModified comparison
      // see.
      get {return InnerText;}
      set {InnerText = value;}
    }

    /// <summary>
    /// Sets or gets the value of the text.
    /// </summary>
    public override string Value {
      // Value is what InternalGotFocusHandler snapshots and InternalLostFocusHandler compares, so
      // overrides of Value decide what counts as a user modification.
      get {return Text;}
      set {Text = value;}
    }

    /// <summary>
    /// @internal
    /// Gets the element's next sibling.
    /// </summary>
    /// <returns>The next sibling element.</returns>
    [Browsable(false)]
    protected HtmlElement NextSibling {
      get {return GetNextSibling();}
    }

    /// <summary>
    /// @internal
    /// Gets the object that specifies the offset parent for the element.
    /// </summary>
    /// <returns>The offset object.</returns>
    [Browsable(false)]
    protected HtmlElement OffsetParent {
      get {return GetOffsetParent();}
    }

    /// <summary>
    /// Gets a rectangle that represents the calculated values for the object's borders, scroll bars, and client areas.
    /// </summary>
    public Rectangle OffsetRectangle {
      // offsetLeft and offsetTop are measured relative to the element's offset parent (see
      // OffsetParent), not to the document or the screen.
      get {return new Rectangle(NativeElement.offsetLeft, NativeElement.offsetTop, NativeElement.offsetWidth, NativeElement.offsetHeight);}
    }

    /// <summary>
    /// Gets the content of the HTML element's end tag.
    /// </summary>
    /// <returns>A string representing the content of the HTML element's end tag.</returns>
    [TypeConverter("RaltaRix.Adapters.LongPropertyConverter, RaltaRix.Adapters")]
    public virtual string OuterHtml {
      get {return NativeElement.outerHTML;}
      set {NativeElement.outerHTML = value;}
    }

    /// <summary>
    /// Gets the content of the HTML element's start tag.
    /// </summary>
    /// <returns>A string representing the content of the HTML element's start tag.</returns>
    [TypeConverter("RaltaRix.Adapters.LongPropertyConverter, RaltaRix.Adapters")]
    public string OuterText {
      get {return NativeElement.outerText;}
      set {NativeElement.outerText = value;}
    }

    /// <summary>
    /// @internal
    /// Gets the element's parent element.
    /// </summary>
    /// <returns>The parent element</returns>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public HtmlElement Parent {
      get {return GetParent();}
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public override ITarget ParentTarget {
      [DebuggerStepThrough]
      get {
        // Falls back from the DOM parent to the containing browser, and then to the document's
        // window. A root element with no browser still reports a parent target. Each use of Parent
        // performs a fresh native lookup.
        if (Parent != null) {
          return Parent;
        }
        if (Browser != null) {
          return Browser;
        }
        return Window;
      }
    }

    /// <summary>
    /// @internal
    /// Gets the element's previous sibling element.
    /// </summary>
    /// <returns>The previous sibling element.</returns>
    [Browsable(false)]
    protected HtmlElement PreviousSibling {
      get {return GetPreviousSibling();}
    }

    /// <summary>
    /// Gets the scroll rectangle of the object, which specifies the size of the object, including the scrollable area opened by setting the overlflow property.
    /// </summary>
    /// <returns>The offset rectangle of the element.</returns>
    public Rectangle ScrollRectangle {
      get {return new Rectangle(NativeElement2.scrollLeft, NativeElement2.scrollTop, NativeElement2.scrollWidth, NativeElement2.scrollHeight);}
    }
    /// <summary>
    /// Gets or sets the current inline Cascading Style Sheet (CSS) properties for the element.
    /// </summary>
    /// <returns>The Cascading Style Sheet (CSS) properties for the element.</returns>
    public string Style {
      // Reads and writes the inline cssText only. Rules applied from style sheets are not
      // included, so the getter returns an empty string for an element styled only by classes.
      get {return NativeElement.style.cssText;}
      set {NativeElement.style.cssText = value;}
    }

    /// <summary>
    /// @internal
    /// Sets or gets the tab order relative to the tab order specified by documentElement.tabIndex of the HTML element.
    /// </summary>
    /// <returns>The numeric value specifying the tab order. -1 removes the element from the tab order.</returns>
    public short TabIndex {
      // Passed straight through to the native tabIndex. A value of -1 takes the element out of the
      // tab order, as the returns note says.
      get {return NativeElement2.tabIndex;}
      set {NativeElement2.tabIndex = value;}
    }

    /// <summary>
    /// Gets the name of the element's Tag.
    /// </summary>
    /// <returns>A string representing the name of the element's Tag.</returns>
    public string TagName {
      get {return NativeElement.tagName;}
    }

    /// <summary>
    /// Gets the parent element.
    /// </summary>
    public ICommonWebTarget ParentElement {
      get {return Parent;}
    }

    /// <summary>
    /// @internal
    /// Indicates whether this target object is a container for other target objects.
    /// </summary>       
    [Browsable(false)]
    public virtual bool IsContainer {
      get {return false;}
    }

    /// <summary>
    /// @internal
    /// Gets a value indicating whether a control is displayed or hidden..
    /// </summary>
    /// <returns>Boolean
    /// <p/><b>true</b> if the element is visible.
    /// <p/><b>false</b> if the element is invisible.
    /// </returns>
    public bool Visible {
      // Uses the computed currentStyle rather than the inline style. A missing style or a missing
      // visibility value is treated as visible, and the comparison ignores case and surrounding
      // spaces, so " HIDDEN" counts as hidden.
      get {var currentStyle = NativeElement2.currentStyle; 
        var visibility = currentStyle == null ? null : currentStyle.visibility; return visibility == null || visibility.ToLower().Trim() != "hidden";}
      // Writes visibility to the inline style. If a property-change subscription is active, this
      // shows up as a "style.visibility" change and raises VisibleChanged and then Shown or
      // Hidden.
      set {var style = NativeElement.style; style.visibility = value ? "visible" : "hidden";}
    }

    /// <summary>
    /// Used to support the "UserModified" target event.
    /// </summary>
    protected string GotFocusValue {
      get {return mGotFocusValue;}
      set {mGotFocusValue = value;}
    }
    /// <summary>
    /// The single backing field read and written by both GotFocusValue and GotFocusValyue.
    /// </summary>
    private string mGotFocusValue;
    
    /// <summary>
    /// Separate locks let the focus and blur registration counts change independently of each other
    /// and of the property-change count.
    /// </summary>
    private object mInternalGotFocusRegisterLock = new object();
    private object mInternalLostFocusRegisterLock = new object();
    
    #endregion

    //---------------------------------------------------------------------------
    #region Public Methods
    //---------------------------------------------------------------------------
    /// <summary>
    /// Creates a <see cref="GetTargetsWarning"/> that contains a verb for disabling UseElementId on the web control.
    /// </summary>
    /// <param name="webControl">The web control to for which to associate the verb. When the verb fires, 
    /// it sets the UseElementId property of this web control to false.</param>
    /// <returns>The GetTargetsWarning.</returns>
    public static GetTargetsWarning CreateDisableUseElementIdWarning(Controls.WebControl webControl)
    {
      // The anonymous delegate captures the webControl argument. When the designer verb is invoked
      // later, it switches that exact control's UseElementId off.
      EventHandler disableUseElementId = new EventHandler(
        delegate(object sender, EventArgs e)
        {
          webControl.UseElementId = false;
        });
      DesignerVerbCollection verbs = new DesignerVerbCollection();
      // The ampersand marks the menu mnemonic in the verb text shown by the designer.
      verbs.Add(new DesignerVerb("&Disable UseElementId for this control", disableUseElementId));

      // Pairs the fixed UseElementId warning text with the verb, so the designer can offer a
      // one-click way out of the incomplete target list.
      return new GetTargetsWarning(GetTargetsUseElementIdWarning, verbs);
    } 
    #endregion

    //---------------------------------------------------------------------------
    #region Internal Methods
    //---------------------------------------------------------------------------

    /// <summary>
    /// Attaches an <see cref="HtmlObjectEventProxy"/> to the native event interface.
    /// </summary>
    /// <param name="name">The name of the event to attach to the native interface.</param>
    /// <param name="proxy">An event proxy that will handle events.</param>
    protected override void AttachEvent(string name, HtmlObjectEventProxy proxy)
    {
      // Event attachment goes through the version 2 interface, so the element must still be alive
      // (not disposed) when a proxy is attached.
      NativeElement2.attachEvent(name, proxy);
    }

    /// <summary>
    /// Detaches an <see cref="HtmlObjectEventProxy"/> from the native event interface.
    /// </summary>
    /// <param name="name">The name of the event to detach from the native interface.</param>
    /// <param name="proxy">An event proxy to detach from the native interface.</param>
    /// <remarks>If the Internet Explorer server exited before DisconnectEvents was called, then
    /// Attempting to call invoke operations on the process won't work with better exceptions.
    /// Therefore need to explicitly check if IE has exited instead of throwing a COMException 
    /// as a response.
    /// </remarks>
    protected override void DetachEvent(string name, HtmlObjectEventProxy proxy)
    {
      // Each link in the chain is null-checked. A missing server or browser is treated as not
      // quitting, so detaching then depends only on the process check.
      bool isQuitting = this.InternetExplorerServer != null && this.InternetExplorerServer.Browser != null && this.InternetExplorerServer.Browser.IsQuitting;
      // When the browser is quitting or the process has already exited, the native detach is
      // skipped entirely rather than calling into a dead COM server. The proxy is simply dropped.
      if (!isQuitting && !Process.HasExited)
      {
        NativeElement2.detachEvent(name, proxy);
      }
    }

    /// <summary>
    /// Gets a collection of all the elements on the page.
    /// </summary>
    /// <returns>An <see cref="HtmlElementCollection"/> representing all elements on the page.</returns>
    protected virtual HtmlElementCollection GetAll()
    {
      // When the caller is on the wrong thread, the same method is re-dispatched through
      // Process.Invoke with no arguments and runs the native branch there. The delegate is created
      // once and reused across calls.
      if (Process.InvokeRequired)
      {
        if (mGetAllDelegate == null)
        {
          mGetAllDelegate = new GetElementCollectionDelegate(GetAll);
        }
        return Process.Invoke(mGetAllDelegate, null) as HtmlElementCollection;
      }
      try
      {
        HtmlElementCollection results;
        // The all collection covers every descendant element, not just direct children. The "as"
        // cast turns an unexpected or missing value into null instead of throwing.
        var tempAll = NativeElement.all as mshtml.IHTMLElementCollection;
        // NOTE - can be null with HtmlElementAction (element above is this, and all is null for some reason) 
        if (tempAll != null) {
          results = new HtmlElementCollection(Document, tempAll);
        }else{
          results = new HtmlElementCollection();
        }
        return results;
      }
      catch (Exception e)
      {
        // Failures are published for diagnostics and then rethrown unchanged, so callers still see
        // the original exception.
        Diagnostics.Diagnostic.PublishException(e);
        throw;
      }
    }
    private GetElementCollectionDelegate mGetAllDelegate;

    /// <summary>
    /// Gets a collection of the element's child elements.
    /// </summary>
    /// <returns>An <see cref="HtmlElementCollection"/> representing the child elements.</returns>
    protected virtual HtmlElementCollection GetChildren()
    {
      // Same marshalling pattern as GetAll. Children returns only direct child elements rather
      // than all descendants.
      if (Process.InvokeRequired)
      {
        if (mGetChildrenDelegate == null)
        {
          mGetChildrenDelegate = new GetElementCollectionDelegate(GetChildren);
        }
        return Process.Invoke(mGetChildrenDelegate, null) as HtmlElementCollection;
      }
      try
      {
        HtmlElementCollection results;
        var tempChildren = NativeElement.children as mshtml.IHTMLElementCollection;
        if (tempChildren != null) {
          results = new HtmlElementCollection(Document, tempChildren);
        }else{
          results = new HtmlElementCollection();
        }
        return results;
      }
      catch (Exception e)
      {
        // Exceptions the web adapter classifies as ignorable are traced as a warning, published,
        // and replaced by an empty collection. Any other exception is published and rethrown.
        if (RaltaRix.Adapters.Web.WebAdapter.IsIgnorableWebException(e))
        {
          RaltaRix.Diagnostics.Diagnostic.TraceWarning(RaltaRix.Diagnostics.TraceCategory.WEB, Adapter, this,
            string.Format("HtmlElement.GetChildren - Exception getting collection was ignored."));
          RaltaRix.Diagnostics.Diagnostic.PublishException(e);
          return new HtmlElementCollection();
        }
        RaltaRix.Diagnostics.Diagnostic.PublishException(e);
        throw;
      }
    }
    private GetElementCollectionDelegate mGetChildrenDelegate;

    /// <summary>
    /// Returns a new wrapper from Document.CreateElement for the native parent, or null at the top
    /// of the tree. Cross-thread calls are marshalled the same way as in GetAll.
    /// </summary>
    protected virtual HtmlElement GetParent()
    {
      HtmlElement result = null;

      if (Process.InvokeRequired)
      {
        if (mGetParentDelegate == null)
        {
          mGetParentDelegate = new GetElementDelegate(GetParent);
        }
        result = Process.Invoke(mGetParentDelegate, null) as HtmlElement;
      }
      else
      {
        try
        {
          // parentElement is null for the root element, which ends loops such as GetElementPath
          // and the table-section walk.
          var native = NativeElement.parentElement;
          if (native != null)
          {
            result = Document.CreateElement(native);
          }
        }
        catch (Exception e)
        {
          Diagnostics.Diagnostic.PublishException(e);
          throw;
        }
      }
      return result;
    }
    private GetElementDelegate mGetParentDelegate;

    /// <summary>
    /// Navigation through the DOM node interface, which can return text and comment nodes as well
    /// as elements.
    /// </summary>
    private HtmlElement GetFirstChild()
    {
      HtmlElement result = null;

      if (Process.InvokeRequired)
      {
        if (mGetFirstChildDelegate == null)
        {
          mGetFirstChildDelegate = new GetElementDelegate(GetFirstChild);
        }
        result = Process.Invoke(mGetFirstChildDelegate, null) as HtmlElement;
      }
      else
      {
        try
        {
          // The "as" cast yields null when the first child node is not an element, for example a
          // text node. The result is then null even if element children follow.
          var native = NativeDOMNode.firstChild as mshtml.IHTMLElement;
          if (native != null)
          {
            result = Document.CreateElement(native);
          }
        }
        catch (Exception e)
        {
          Diagnostics.Diagnostic.PublishException(e);
          throw;
        }
      }
      return result;
    }
    private GetElementDelegate mGetFirstChildDelegate;

    /// <summary>
    /// Same marshalling and wrapping pattern as GetFirstChild, applied to the next sibling node.
    /// </summary>
    private HtmlElement GetNextSibling()
    {
      HtmlElement result = null;

      if (Process.InvokeRequired)
      {
        if (mGetNextSiblingDelegate == null)
        {
          mGetNextSiblingDelegate = new GetElementDelegate(GetNextSibling);
        }
        result = Process.Invoke(mGetNextSiblingDelegate, null) as HtmlElement;
      }
      else
      {
        try
        {
          // If the immediately following node is text or a comment, the cast gives null and no
          // later element sibling is searched for.
          var native = NativeDOMNode.nextSibling as mshtml.IHTMLElement;
          if (native != null)
          {
            result = Document.CreateElement(native);
          }
        }
        catch (Exception e)
        {
          Diagnostics.Diagnostic.PublishException(e);
          throw;
        }
      }
      return result;
    }
    private GetElementDelegate mGetNextSiblingDelegate;

    /// <summary>
    /// Mirror of GetNextSibling for the preceding node, with the same non-element rule.
    /// </summary>
    private HtmlElement GetPreviousSibling()
    {
      HtmlElement result = null;

      if (Process.InvokeRequired)
      {
        if (mGetPreviousSiblingDelegate == null)
        {
          mGetPreviousSiblingDelegate = new GetElementDelegate(GetPreviousSibling);
        }
        result = Process.Invoke(mGetPreviousSiblingDelegate, null) as HtmlElement;
      }
      else
      {
        try
        {
          // As with the next sibling, a preceding text node produces null rather than the nearest
          // element before it.
          var native = NativeDOMNode.previousSibling as mshtml.IHTMLElement;
          if (native != null)
          {
            result = Document.CreateElement(native);
          }
        }
        catch (Exception e)
        {
          Diagnostics.Diagnostic.PublishException(e);
          throw;
        }
      }
      return result;
    }
    private GetElementDelegate mGetPreviousSiblingDelegate;

    /// <summary>
    /// The offset parent is the element that OffsetRectangle coordinates are measured from. The
    /// same marshalling and wrapping pattern applies.
    /// </summary>
    private HtmlElement GetOffsetParent()
    {
      HtmlElement result = null;

      if (Process.InvokeRequired)
      {
        if (mGetOffsetParentDelegate == null)
        {
          mGetOffsetParentDelegate = new GetElementDelegate(GetOffsetParent);
        }
        result = Process.Invoke(mGetOffsetParentDelegate, null) as HtmlElement;
      }
      else
      {
        try
        {
          var native = NativeElement.offsetParent;
          if (native != null)
          {
            result = Document.CreateElement(native);
          }
        }
        catch (Exception e)
        {
          Diagnostics.Diagnostic.PublishException(e);
          throw;
        }
      }
      return result;
    }
    private GetElementDelegate mGetOffsetParentDelegate;

    /// <summary>
    /// Plain cached reference with no validity check. GetAttachedTableSectionTarget is the accessor
    /// that discards it when it is no longer attached.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public TableSectionTarget TableSectionTarget
    {
      [DebuggerStepThrough]
      get { return mTableSectionTarget; }
      [DebuggerStepThrough]
      set { mTableSectionTarget = value; }
    }

    /// <summary>
    /// Resolves the table section (for example a body, head or foot group) that owns this element.
    /// It walks up from this element to the nearest table row and asks the row's table for the
    /// section of that row index. The result is cached on both the row and this element, and the
    /// cached value is returned while it stays attached.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public TableSectionTarget GetAttachedTableSectionTarget()
    {
      // A cached section that has become detached is discarded. After rows are removed, the row
      // index may map to a different section, so the stale association must not be reused.
      if (mTableSectionTarget != null && !mTableSectionTarget.IsAttached)
      {
        // null out our cached value if it has become un-attached, as it could have been 
        // replaced by a different object at an index (e.g. if some of the rows were deleted, then we
        // could find ourselves associated with a different sectionTarget (e.g. TR 25472)
        mTableSectionTarget = null;
      }

      if (mTableSectionTarget == null)
      {
        // The walk starts at this element, so a row element finds its own section on the first
        // pass.
        HtmlElement elm = this;

        while (elm != null)
        {
          var rowElement = elm as HtmlTableRowElement;

          if (rowElement != null)
          {
            //we found the "TR" element relative to this tag (which is likely a "TD")

            var sectionTarget = rowElement.TableElement.GetParentForRow(rowElement.Index);
            // Only an attached section is accepted. Otherwise the walk continues upward from the
            // row to look for an enclosing row.
            if (sectionTarget != null && sectionTarget.IsAttached)
            {
              //cache the TableSectionTarget for the TR's parent (could be TBODY/HEAD/FOOT)
              rowElement.TableSectionTarget = sectionTarget;

              // cache the target as a child of the section target 
              rowElement.TableSectionTarget.Targets.Add(this);
              // Besides caching the section on the row, this element is added to the section's
              // Targets, making it a child target of that section.
              mTableSectionTarget = rowElement.TableSectionTarget;
              break;
            }
          }

          // Each step up is a native parentElement lookup. The loop ends at the root, where Parent
          // returns null.
          elm = elm.Parent;

          // Table items stop as soon as the walk reaches a table element. Their section must come
          // from a row inside that table, not from an outer table further up.
          if (elm is HtmlTableElement && this is IHtmlTableItem)
          {
            //stop when it looks like we are expecting this to be in a table
            break;
          }
        }
      }
      return mTableSectionTarget;
    }
    private TableSectionTarget mTableSectionTarget;

    /// <summary>
    /// @internal
    /// Sets the object for use by this adapter.
    /// </summary>
    /// <param name="adapter">The adapter creating this object.</param>
    /// <param name="process">The internet explorer process.</param>
    /// <param name="server">The internet explorer server.</param>
    /// <param name="browser">The browser containing this control.</param>
    /// <param name="document">The document containing this control.</param>
    /// <param name="nativeObject">The native object.</param>
    public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
    {
      // The cast throws InvalidCastException if the native object is not an HTML element. The
      // element is stored before base.Initialize runs, so any member reached during base
      // initialization can already use it.
      mIHTMLElement = (mshtml.IHTMLElement)nativeObject;
      base.Initialize(adapter, process, server, browser, document, nativeObject);		
    }
    /// <summary>
    /// Only mIHTMLElement is set at initialization. The other three interface fields are lazily
    /// cast from it by the Native* properties, and all four are cleared in Dispose.
    /// </summary>
    private mshtml.IHTMLElement mIHTMLElement;
    private mshtml.IHTMLElement2 mIHTMLElement2;
    private mshtml.IHTMLElement3 mIHTMLElement3;
    private mshtml.IHTMLDOMNode mIHTMLDOMNode;
    private Hashtable mElementCollectionHash;
    /// <summary>
    /// These counts track how many public subscriptions depend on each private native event. The
    /// native handler is attached when a count goes from 0 to 1 and detached when it returns to 0.
    /// </summary>
    private int mInternalPropertyChangeRegisterCount;
    private int mInternalGotFocusRegisterCount;
    private int mInternalLostFocusRegisterCount;
    
    //---------------------------------------------------------------------------

    #endregion

    //---------------------------------------------------------------------------
    #region Protected Methods
    //---------------------------------------------------------------------------

    protected HtmlElement AppendChild(HtmlElement newElement)
    {
      // BeforeEnd places the new element as the last child. The wrapper returned is the one built
      // around whatever the native insertion returns.
      return InsertAdjacentElement(HtmlElementInsertionOrientation.BeforeEnd, newElement);
    }

    /// <summary>
    /// Clicks the element.
    /// </summary>
    /// Native event handlers are not raised. Use Click().
    /// <seealso cref="HtmlElement.Click()"/>
    public void PerformClick()
    {
      // Calls the native click method directly. As the summary notes, this does not go through
      // Click event handlers registered on this wrapper.
      NativeElement.click();
    }
    
    /// <summary>
    /// Sets input focus to the control/window.
    /// </summary>
    /// <exception cref="System.Runtime.InteropServices.COMException">
    /// Thrown if the control cannot be focused.
    /// </exception>
    public virtual void Focus()
    {
      // Focusing goes through the version 2 interface. If InternalGotFocus is attached, the
      // resulting native focus event drives GotFocus and the UserModified snapshot.
      NativeElement2.focus();
    }

    /// <summary>
    /// Gets the value of the given element attribute.
    /// </summary>
    /// <param name="attributeName">The attribute name.</param>
    /// <returns>The attribute value (a string) at the given attribute name, or null if not found.</returns>
    public string GetAttribute(string attributeName) {
      // The flag value 0 is passed through to the native getAttribute. A null result maps to null;
      // any other value, including non-string values, is returned as its ToString form.
      var result = NativeElement.getAttribute(attributeName, 0);
      if (result == null) {
        return null;
      }
      return result.ToString();
    }

    /// <summary>
    /// Gets an element by its tag name.
    /// </summary>
    /// <param name="tagName">Name of the tag.</param>
    /// <returns>A reference to the element.</returns>
    public HtmlElementCollection GetElementsByTagName(string tagName)
    {
      // The convenience overload always bypasses the cache for the lookup, although the fresh
      // result is still stored in the cache afterwards.
      return GetElementsByTagName(tagName, false);
    }

    /// <summary>
    /// Gets an element by its tag name.
    /// </summary>
    /// <param name="tagName">Name of the tag.</param>
    /// <param name="useCache">True to use the collection cache.</param>
    /// <returns>A reference to the element.</returns>
    public HtmlElementCollection GetElementsByTagName(string tagName, bool useCache)
    {
      // Arguments are packed into an object array in declaration order (tag name, then useCache)
      // for the marshalled call.
      if (Process.InvokeRequired)
      {
        if (mGetElementsByTagNameDelegate == null)
        {
          mGetElementsByTagNameDelegate = new GetElementsByTagNameDelegate(GetElementsByTagName);
        }
        return Process.Invoke(mGetElementsByTagNameDelegate, new object[] { tagName, useCache}) as HtmlElementCollection;
      }
      HtmlElementCollection result = null;

      // A null tag name skips all work and returns null instead of an empty collection.
      if (tagName != null)
      {
        // The whole normalize, lookup, fetch and store sequence holds the hashtable's SyncRoot, so
        // two callers cannot fetch and overwrite the same tag entry at the same time.
        lock (ElementCollectionHash.SyncRoot)
        {
          // Normalizing makes cache keys case- and space-insensitive, for example "div " and "DIV"
          // both become the key "DIV".
          tagName = tagName.ToUpper().Trim();		

          // With useCache false the stored entry is ignored and a fresh native collection is
          // always fetched.
          if (useCache)
          {
            result = ElementCollectionHash[tagName] as HtmlElementCollection;
          }

          if (result == null)
          {
            try
            {
              var tempElementCollection = NativeElement2.getElementsByTagName(tagName);
              if (tempElementCollection != null) 
              {
                result = new HtmlElementCollection(Document, tempElementCollection);
              }

              // An empty upper-case result triggers a second native query with the lower-case
              // name. For example, "DIV" returning zero elements is retried as "div".
              if (result == null || result.Count == 0)
              {
                // TR 19994 - try lower case version of tag name
                tempElementCollection = NativeElement2.getElementsByTagName(tagName.ToLower().Trim());
                if (tempElementCollection != null) 
                {
                  result = new HtmlElementCollection(Document, tempElementCollection);
                }
                else
                {
                  // When the lower-case query returns no collection at all, an empty collection is
                  // used, so a non-null tag name always produces a non-null result.
                  result = new HtmlElementCollection();
                }
              }
            }
            catch (Exception e)
            {
              Diagnostics.Diagnostic.PublishException(e);
              throw;
            }

            // The result is stored under the upper-case key even when useCache was false, so a
            // later cached call sees the most recently fetched collection.
            ElementCollectionHash[tagName] = result;
          }
        }
      }
      return result;
    }
    private GetElementsByTagNameDelegate mGetElementsByTagNameDelegate;

    /// <summary>
    /// @internal
    /// Inserts an element into the document in a position adjacent to the current element.
    /// </summary>
    /// <param name="orientation">One of the <see cref="HtmlElementInsertionOrientation"/> values indicating the orientation of the element being inserted.</param>
    /// <param name="element">The element being inserted into the DOM.</param>
    /// <returns>Returns the inserted element.</returns>
    protected HtmlElement InsertAdjacentElement(HtmlElementInsertionOrientation orientation, HtmlElement element)
    {
      // Marshalled like the other DOM operations, passing orientation and element in parameter
      // order.
      if (Process.InvokeRequired)
      {
        if (mInsertAdjacentElementDelegate == null)
        {
          mInsertAdjacentElementDelegate = new InsertAdjacentElementDelegate(InsertAdjacentElement);
        }
        return Process.Invoke(mInsertAdjacentElementDelegate, new object[]{orientation, element}) as HtmlElement;
      }
      try
      {
        // The enum value's name is passed as the native position string. The inserted element must
        // already be wrapped, since its NativeElement is what gets inserted.
        var nativeElement = NativeElement2.insertAdjacentElement(orientation.ToString(), element.NativeElement);
        // A null native return maps to null; otherwise the inserted node is wrapped anew through
        // the document.
        return nativeElement != null ? Document.CreateElement(nativeElement) : null;
      }
      catch (Exception e)
      {
        Diagnostics.Diagnostic.PublishException(e);
        throw;
      }
    }
    private InsertAdjacentElementDelegate mInsertAdjacentElementDelegate; 

    /// <summary>
    /// Raises an HTML event using the FireEvent method.
    /// </summary>
    [TypeManagement.MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
    public void RaiseEvent(HtmlEvent htmlEvent)
    {
      object result = null;
      // The enum member's name is passed as the native event name, for example onclick. The result
      // object is passed by reference as the native call requires and is then discarded.
      NativeElement3.FireEvent(htmlEvent.ToString(), ref result);
    }

    /// <summary>
    /// Raises an HTML event on the current element
    /// </summary>
    /// <param name="htmlEvent">The HtmlEvent to raise.</param>
    public void RaiseEvent(HtmlEvent2 htmlEvent)
    {
      // Rather than calling the native fire method, this runs a page script function with the raw
      // native element and the event name. That script must be present in the document.
      Document.InvokeScript("raltarix_raiseHtmlEvent", new object[] {mIHTMLElement, htmlEvent.ToString()});
    }

    /// <summary>
    /// Removes input focus from the control.
    /// </summary>
    /// <exception cref="System.Runtime.InteropServices.COMException">Thrown if the control doesn't support
    /// losing focus.</exception>
    [Description("Removes focus from the element.")]
    public virtual void RemoveFocus()
    {
      // If InternalLostFocus is attached, the native blur that follows triggers the UserModified
      // comparison and then LostFocus.
      NativeElement2.blur();
    }

    /// <summary>
    /// Scrolls the specific element into view.
    /// </summary>
    public void ScrollIntoView(bool alignWithTop)
    {
      // A true value aligns the element with the top of the visible area; false aligns it with the
      // bottom.
      NativeElement.scrollIntoView(alignWithTop);
    }

    /// <summary>
    /// Sets the value of the given element attribute.
    /// </summary>
    /// <param name="attributeName">The attribute name to set.</param>
    /// <param name="value">The value of the given attribute.</param>
    public void SetAttribute(string attributeName, string value)
    {
      // Always writes a string value with flag 0. GetAttribute is the matching read path.
      NativeElement.setAttribute(attributeName, value, 0);
    }

    /// <summary>
    /// Calculates the left and top coordinates of the element's smallest bounding rectangle.
    /// </summary>
    /// <returns></returns>
    public virtual Rectangle CalculateRectangle()
    {
      // Starts as Rectangle.Empty, so any COM failure during the calculation returns an all-zero
      // rectangle rather than throwing.
      Rectangle rect = Rectangle.Empty;
      try
      {
        // The bounding rectangle is relative to the element's own document viewport. Width and
        // height come from edge differences; for example left 10 and right 110 give width 100.
        var result = NativeElement2.getBoundingClientRect();
        rect.X = result.left;
        rect.Y = result.top;
        rect.Width = (result.right - result.left);
        rect.Height = (result.bottom - result.top);

        // check for being in a frame
        HtmlBrowser browser = Browser;
        // Inside a frame, the frame element's own rectangle is added. That call recurses through
        // nested frames, so an element at X 10 in a frame placed at X 50 ends up at X 60.
        if (browser != null && browser.IsFrame)
        {
          // offset coordinate relative to frame element's location
          Rectangle frameRect = browser.FrameElement.CalculateRectangle();
          rect.X += frameRect.X;
          rect.Y += frameRect.Y;
        }
      }
      catch (COMException)
      {
        // I.e. - "Unspecified COM error" e.g. TR 3-9UIIPN is an example of this for popup windows when they are not focused
        return Rectangle.Empty;
      }

      return rect;
    }

    /// <summary>
    /// Calculate's the element's rectangle having adjusted for its nested location in the browser window.
    /// </summary>
    /// <returns></returns>
    public Rectangle CalculateScreenRectangle()
    {
      // Converts the document-relative rectangle to screen coordinates by offsetting it by the
      // server window's screen location. An element at (20, 30) in a server at (100, 200) becomes
      // (120, 230).
      var rect = CalculateRectangle();
      rect.Offset(this.InternetExplorerServer.ScreenRectangle.Location);
      return rect;
    }
    
    /// <summary>
    /// Highlights the element.
    /// </summary>
    /// <seealso cref="HtmlElement.UnHighlight"></seealso>
    public void Highlight() {
      // The flag stops repeated calls from running the highlight script again while the element is
      // already highlighted.
      if (!mIsHighlighted) {
        mIsHighlighted = true;
        Document.InvokeRaltaRixScript("raltarix_Highlight", new object[]{mIHTMLElement});
      }
    }
    private bool mIsHighlighted;

    /// <summary>
    /// Removes the element highlight.
    /// </summary>
    /// <seealso cref="HtmlElement.Highlight"></seealso>
    public void UnHighlight() {
      if (mIsHighlighted) {
        mIsHighlighted = false;
        // The un-highlight script receives no element argument. Only the flag on this wrapper
        // decides whether it runs, so a different wrapper for the same element will not remove
        // this highlight.
        Document.InvokeRaltaRixScript("raltarix_UnHighlight", null);
      }
    }

    /// <summary>
    /// This method provides the path between an element and its upper most parent.
    /// </summary>
    /// <returns>An array of strings representing tag names of all parents up to the body tag.</returns>
    public string[] GetElementPath() {
      // Collects tag names from this element upward until Parent returns null. The array therefore
      // starts with this element's tag and ends with the root element's tag.
      ArrayList pathList = new ArrayList();
      HtmlElement element = this;
      while (element != null) {
        pathList.Add(element.TagName);
        element = element.Parent;
      }
      return (string[])pathList.ToArray(typeof(String));
    }

    /// <summary>
    /// @internal
    /// Legacy browsers support.
    /// Check the adapter to see if we're supposed to activate the containing tab of this element.
    /// </summary>
    /// <param name="adapter">Web adapter.</param>
    public void ActivateTab(IAdapter adapter, bool error) {
      // Delegates entirely to the document. The element itself adds nothing to the tab activation.
      Document.ActivateLegacyBrowserTab(adapter, error);
    }
    
    public override void Detach()
    {
      // The cached section target is cleared after the base detach, so a later
      // GetAttachedTableSectionTarget call recomputes it from scratch.
      base.Detach();
      TableSectionTarget = null;
    }

    /// <summary>
    /// Chooses the control this element should belong to, in priority order: an attached table
    /// section, the owning table for table items, the owning form for form items, then the nearest
    /// attached table cell ancestor. The document's control is the final fallback, so the result is
    /// never null while Document is present.
    /// </summary>
    protected IControl FindParentControl()
    {
      // TR 12442 - IR20060303M12 
      // - If we're deserializing the tree, element1 could be parent of element2, but we might want element2 w/ generally table rows etc.
      // So, we can first check to see if the TableSectionTarget is assigned and use its control if possible
      IControl control = null;

      //prefer the table section target over other possible associations (e.g. TH tag in a TR, with TD tags)
      var tableSection = this.GetAttachedTableSectionTarget();
      // The section is checked first because a row can sit inside another element in the DOM while
      // belonging to a section target elsewhere in the target tree.
      if (tableSection != null)
      {
        control = tableSection.Control;
      }
      else if (this is IHtmlTableItem)
      {
        // Only reached when no attached section was found. Table items then fall back to the whole
        // table's control.
        control = ((IHtmlTableItem)this).TableElement.Control;
      }
      else if (this is IHtmlFormItem)
      {
        control = ((IHtmlFormItem)this).FormElement.Control;
      }
      else
      {
        // if we're still not associated with anything, check our parent table cells (TH, TD) before using the document control
        for (var element = this.Parent; element != null; element = element.Parent)
        {
          // Only attached table cell ancestors count. A detached cell is skipped and the search
          // continues upward.
          if (element is HtmlTableCellElement && element.IsAttached)
          {
            control = element.Control;
            break;
          }
        }
      }

      // Falling back to the document's control gives every element a control, even when nothing
      // more specific is associated.
      if (control == null)
      {
        //the value of this.Control will be set based on this 
        control = Document.Control;
      }
      return control;
    }    
    #endregion

    //---------------------------------------------------------------------------
    #region Private Methods
    //---------------------------------------------------------------------------

    protected override void Dispose(bool disposing, bool disconnect)
    {
      // The managed cleanup runs under SyncRoot so it cannot interleave with other locked work on
      // this object. The finalizer path (disposing false) goes straight to the base class.
      if (disposing)
      {
        lock (SyncRoot)
        {
          // Events are disconnected before the native references are dropped, because detaching
          // needs NativeElement2 to still be available.
          DisconnectEvents();
          if (Control != null)
          {
            Control.Detach();
          }
          if (mElementCollectionHash != null)
          {
            // The collection cache is cleared under its own lock, matching the lock
            // GetElementsByTagName holds while reading and writing it.
            lock (mElementCollectionHash.SyncRoot)
            {
              mElementCollectionHash.Clear();
            }
          }
          // Clearing these makes the Native* properties recompute nothing after disposal. Together
          // with the IsDisposed checks, later access throws ObjectDisposedException.
          mIHTMLDOMNode = null;
          mIHTMLElement = null;
          mIHTMLElement2 = null;
          mIHTMLElement3 = null;
          base.Dispose(true, disconnect);
        }
      }
      else
      {
        base.Dispose(false, disconnect);
      }
    }

    /// <summary>
    /// Shows a tooltip anchored at the element's location and using its height and width.
    /// </summary>
    /// <param name="text">The text for the tooltip.</param>
    /// <param name="title">The title for the tooltip.</param>
    /// <param name="icon">The icon for the tooltip.</param>
    /// <param name="textColor">The color of the text in the body of the tooltip.</param>
    /// <param name="backgroundColor">The background color for the tooltip.</param>
    /// <param name="anchorPosition">The location to anchor the tooltip.</param>
    /// <param name="maxWidth">The maximum width for the tooltip in pixels.</param>
    public void ShowTooltip(string text, string title, ToolTipIcon icon, Color textColor, Color backgroundColor, ToolTipAnchorPosition anchorPosition, int maxWidth)
    {
      // Passes the document-relative rectangle from CalculateRectangle, not the screen rectangle,
      // together with all styling arguments to the server.
      var elementRect = this.CalculateRectangle();
      this.InternetExplorerServer.ShowTooltip(text, title, icon, textColor, backgroundColor, anchorPosition, maxWidth, elementRect);
    }

    /// <summary>
    /// Hides a tooltip (applies both to RaltaRix tooltips and non-RaltaRix tooltips).
    /// </summary>
    public void HideTooltip()
    {
      this.InternetExplorerServer.HideTooltip();
    }

    /// <summary>
    /// Destroys a tooltip by removing its html from the body of its internet explorer server. Throws an InvalidOperationException if 'show' was never previously called (i.e. for a non-RaltaRix tooptip).
    /// </summary>
    public void DestroyTooltip()
    {
      // Per the summary, this throws InvalidOperationException when no tooltip was shown through
      // the server first.
      this.InternetExplorerServer.DestroyTooltip();
    }          
    #endregion

    //---------------------------------------------------------------------------
    #region Obsolete
    //---------------------------------------------------------------------------
    
    /// <internalonly/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual ICollection GetTargets(IControl control)
    {
      // Returns null when the control is not a web control, when no document is available in the
      // element-id path, or when no element with that id has the expected tag.
      HtmlElementCollection targets = null;
      var webControl = control as Controls.WebControl;
      if (webControl != null)
      {
        if (webControl.TagName != null)
        {
          // The id lookup is used only when UseElementId is on and an element id is set. Otherwise
          // the lookup goes by tag name.
          if (webControl.UseElementId && !string.IsNullOrEmpty(webControl.ElementId))
          {
            // TR 26840 - check the global mode settings first to see if we want to use getElementById, or getElementsById (which
            // could potentially return multiple elements e.g. input type="radio"

            if (Site != null && Site.DesignMode && Document != null)
            {
              // In design mode, a lookup by id and tag that can return several elements is used,
              // for example radio inputs that share an id.
              targets = Document.GetElementsByIdAndTagName(webControl.ElementId, webControl.TagName, true);
            }
            else if (Document != null)
            {
              // At run time only the single element returned for the id is considered, and it must
              // match the control's tag name.
              var targetElement = Document.GetElementById(webControl.ElementId);
              // The tag comparison is an exact, case-sensitive string equality, so "INPUT" and
              // "input" do not match.
              if (targetElement != null && targetElement.TagName == webControl.TagName)
              {
                targets = new HtmlElementCollection(new HtmlElement[] { targetElement });
              }
            }
          }
          else
          {
            // The tag-name path uses the cache, so repeated target lookups for the same tag reuse
            // the stored collection.
            targets = GetElementsByTagName(webControl.TagName, true);
          }
        }
        else
        {
          // A web control without a tag name cannot be matched and raises an application exception
          // rather than returning null.
          throw new BaseApplicationException("Web control tag name not set. May indicate a serialization exception.");
        }
      }
      return targets;
    }

    /// <inheritdoc/>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual ICollection GetTargets(IControl control, out GetTargetsWarning warning)
    {
      Controls.WebControl webControl;
      // The warning depends only on UseElementId being on, whether or not an element id is set.
      // The target list itself comes from the one-argument overload.
      if ((webControl = control as Controls.WebControl) != null && webControl.UseElementId)
      {
        warning = CreateDisableUseElementIdWarning(webControl);
      }
      else
      {
        warning = null;
      }
      return GetTargets(control);
    }

    #endregion

    #region IBasicControlTarget Members

    /// <summary>
    /// Every IBasicControlTarget geometry member recomputes CalculateRectangle on each access, so
    /// the values follow the current layout. Bottom equals Y plus Height.
    /// </summary>
    int IBasicControlTarget.Bottom
    {
      get { return CalculateRectangle().Bottom; }
    }

    System.Drawing.Rectangle IBasicControlTarget.Bounds
    {
      get
      {
        return CalculateRectangle();
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Unlike the public ClientRectangle, this explicit interface member returns the full bounding
    /// rectangle from CalculateRectangle.
    /// </summary>
    Rectangle IBasicControlTarget.ClientRectangle
    {
      get { return CalculateRectangle(); }
    }

    /// <summary>
    /// Screen coordinates come from CalculateScreenRectangle, which offsets by the server window's
    /// location.
    /// </summary>
    Rectangle IBasicControlTarget.ScreenRectangle
    {
      get { return CalculateScreenRectangle(); }
    }

    #endregion

    #region IControlTarget Members

    bool IControlTarget.Focused
    {
      get { throw new NotImplementedException(); }
    }

    int IBasicControlTarget.Height
    {
      get { return CalculateRectangle().Height; }
      set { throw new NotImplementedException(); }
    }

    int IBasicControlTarget.Left
    {
      get { return CalculateRectangle().Left; }
      set { throw new NotImplementedException(); }
    }

    Point IBasicControlTarget.Location
    {
      get { return CalculateRectangle().Location; }
      set { throw new NotImplementedException(); }
    }

    /// <inheritdoc/>
    public override string NativeTypeName
    {
      // The native type reported for this target is the element's tag name, for example "DIV".
      get { return TagName; }
    }

    /// <inheritdoc/>
    public override string ObjectId
    {
      // The same constant identifier is reported for every plain element wrapper.
      get { return "HTMLELEMENT(DEPRECATED)"; }
    }

    int IBasicControlTarget.Right
    {
      get { return CalculateRectangle().Right; }
    }

    Size IBasicControlTarget.Size
    {
      get { return CalculateRectangle().Size; }
      set { throw new NotImplementedException(); }
    }

    int IBasicControlTarget.Top
    {
      get { return CalculateRectangle().Top; }
      set { throw new NotImplementedException(); }
    }

    int IBasicControlTarget.Width
    {
      get { return CalculateRectangle().Width; }
      set { throw new NotImplementedException(); }
    }

    void IControlTarget.Activate()
    {
      // Activating the target means giving the element input focus.
      Focus();
    }

    void IControlTarget.Hide()
    {
      // Hiding writes visibility hidden to the inline style through Visible.
      Visible = false;
    }

    /// <summary>
    /// Takes a screen shot of this HtmlElement with its rectangle drawn.
    /// </summary>
    public Image GetScreenShot()
    {
      return GetScreenShot(true);
    }

    /// <summary>
    /// Takes a screen shot of this HtmlElement.
    /// </summary>
    /// <param name="drawRectangle"></param>
    /// <returns></returns>
    public Image GetScreenShot(bool drawRectangle)
    {
      // Delegates to the screenshot helper with the server window, this element and the rectangle
      // flag. The parameterless overload passes true.
      return ScreenShotHelper.GetRaltaRixScreenShot(InternetExplorerServer, this, drawRectangle);
    }

    #region Not implemented members

    string IControlTarget.GetText(int bufferSize)
    {
      // Truncates InnerText to bufferSize characters; for example "Hello world" with a buffer size
      // of 5 gives "Hello". Shorter text is returned unchanged.
      string text = InnerText;
      if (text.Length > bufferSize)
      {
        text = text.Substring(0, bufferSize);
      }
      return text;
    }

    void IControlTarget.PerformClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Listing for IControlTarget.
    /// </summary>
    bool IControlTarget.PerformSynchronousClick()
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousClick(int timeout)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousClick(int x, int y, int timeout)
    {
      throw new NotImplementedException();
    }

    void IControlTarget.PerformDoubleClick()
    {
      throw new NotImplementedException();
    }

    void IControlTarget.PerformDoubleClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousDoubleClick()
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousDoubleClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousDoubleClick(int timeout)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousDoubleClick(int x, int y, int timeout)
    {
      throw new NotImplementedException();
    }

    void IControlTarget.PerformRightClick()
    {
      throw new NotImplementedException();
    }

    void IControlTarget.PerformRightClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousRightClick()
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousRightClick(int x, int y)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousRightClick(int timeout)
    {
      throw new NotImplementedException();
    }

    bool IControlTarget.PerformSynchronousRightClick(int x, int y, int timeout)
    {
      throw new NotImplementedException();
    }

    void IControlTarget.SendKeys(string keys, bool focus)
    {
      throw new NotImplementedException();
    }

    void IControlTarget.PerformEnter()
    {
      throw new NotImplementedException();
    }

    void IControlTarget.Show()
    {
      // Showing writes visibility visible to the inline style through Visible.
      Visible = true;
    }

    void IControlTarget.ShowContextMenu()
    {
      throw new NotImplementedException();
    }

    void IControlTarget.ShowContextMenu(int x, int y)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Listing for IControlTarget.
    /// </summary>
    public event System.ComponentModel.CancelEventHandler Clicking
    {
      add {} remove {}
    }

    public event System.ComponentModel.CancelEventHandler DoubleClicking
    {
      add { }
      remove { }
    }

    public event EventHandler EnabledChanged
    {
      add {}
      remove {}
    }

    public event EventHandler RightClick
    {
      add { }
      remove { }
    }

    public event System.ComponentModel.CancelEventHandler RightClicking
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Raised when the control has been hidden.
    /// </summary>
    public event System.EventHandler Hidden
    {
      // Hidden, Shown, VisibleChanged, InnerTextChanged and InnerHtmlChanged all share the
      // property-change count. The native handler stays attached while any of them, or
      // TextChanged, has a subscriber.
      add {AddEventHandler(HiddenEvent, value);RegisterInternalPropertyChangeEvent();}
      remove {RemoveEventHandler(HiddenEvent, value);UnregisterInternalPropertyChangeEvent();}
    }

    /// <summary>
    /// Shown is raised by InternalPropertyChangeHandler after VisibleChanged, when Visible reads
    /// true.
    /// </summary>
    public event System.EventHandler Shown
    {
      add { AddEventHandler(ShownEvent, value); RegisterInternalPropertyChangeEvent(); }
      remove { RemoveEventHandler(ShownEvent, value); UnregisterInternalPropertyChangeEvent(); }
    }

    /// <summary>
    /// VisibleChanged fires for every "style.visibility" property change, before Shown or Hidden.
    /// </summary>
    public event System.EventHandler VisibleChanged
    {
      add { AddEventHandler(VisibleChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
      remove { RemoveEventHandler(VisibleChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
    }

    /// <summary>Raised when the InnerText property value changes.</summary>
    public event EventHandler InnerTextChanged
    {
      // InnerTextChanged is raised together with the TextChanged key when the native property
      // change names innerText.
      add { AddEventHandler(InnerTextChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
      remove { RemoveEventHandler(InnerTextChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
    }

    /// <summary>Raised when the InnerHtml property value changes.</summary>
    public event EventHandler InnerHtmlChanged
    {
      // InnerHtmlChanged is raised only when the property change names innerHTML.
      add { AddEventHandler(InnerHtmlChangedEvent, value); RegisterInternalPropertyChangeEvent(); }
      remove { RemoveEventHandler(InnerHtmlChangedEvent, value); UnregisterInternalPropertyChangeEvent(); }
    }
           
    #endregion

    /// <summary>
    /// Gets the screen rectangle for the label on the Web page.
    /// </summary>
    /// <returns>The screen rectangle for the label.</returns>
    public Rectangle GetScreenRectangle()
    {
      // Clips the element's screen rectangle to the server window so that only the visible part is
      // returned.
      var bounds = this.CalculateScreenRectangle();

      Rectangle finalRect = bounds;

      Rectangle ieScreenRect = this.InternetExplorerServer.ScreenRectangle;

      // width adjustment
      if ((bounds.X + bounds.Width) > (ieScreenRect.X + ieScreenRect.Width))
      {
        // Overhang on the right is trimmed. For example, an element at X 100 with width 300 in a
        // window spanning 0 to 350 keeps width 250.
        finalRect.Width = bounds.Width - ((bounds.X + bounds.Width) - (ieScreenRect.X + ieScreenRect.Width));
      }
      else if (bounds.X < ieScreenRect.X)
      {
        // Otherwise, overhang on the left is trimmed and the rectangle starts at the window edge.
        // For example, X -20 with width 100 becomes X 0 with width 80.
        finalRect.Width = bounds.Width - (ieScreenRect.X - bounds.X);
        finalRect.X = ieScreenRect.X;
      }

      // height adjustment
      if ((bounds.Y + bounds.Height) > (ieScreenRect.Y + ieScreenRect.Height))
      {
        // The same trim on the bottom edge. Y 500 with height 200 in a window spanning 0 to 600
        // keeps height 100.
        finalRect.Height = bounds.Height - (int)((bounds.Y + bounds.Height) - (ieScreenRect.Y + ieScreenRect.Height));
      }
      else if (bounds.Y < ieScreenRect.Y)
      {
        // The same trim on the top edge. Y -30 with height 100 becomes Y 0 with height 70.
        finalRect.Height = bounds.Height - (ieScreenRect.Y - bounds.Y);
        finalRect.Y = ieScreenRect.Y;
      }
      return finalRect;
    }

    /// <summary>
    /// Activates the parent tab and brings this control into view.
    /// </summary>
    public void ActivateAndBringToFront()
    {
      // The tab is activated without the error flag, then the server window is brought to the
      // foreground.
      this.ActivateTab(this.Adapter, false);
      this.InternetExplorerServer.SetForegroundWindow();
    }
    #endregion

    //---------------------------------------------------------------------------
    #region Protected methods
    //---------------------------------------------------------------------------

    /// <summary>
    /// Registers an internal event used by the target framework when user actions perform actions (such as typing in a text area)
    /// </summary>
    protected void RegisterInternalGotFocusEvent()
    {
      // Reference counting lets GotFocus and UserModified share one native handler. Subscribing
      // both takes the count to 2, and removing GotFocus leaves the handler attached at 1.
      lock (mInternalGotFocusRegisterLock)
      {
        if (mInternalGotFocusRegisterCount == 0)
        {
          // Attached only on the 0 to 1 transition, so the native handler is never added twice.
          InternalGotFocus += new HtmlElementEventHandler(InternalGotFocusHandler);
        }
        mInternalGotFocusRegisterCount++;
      }
    }

    /// <summary>
    /// Unregisters an internal event used by the target framework when user actions perform actions (such as typing in a text area)
    /// </summary>
    protected void UnregisterInternalGotFocusEvent()
    {
      // Decrements are ignored at zero, so an extra unsubscribe cannot drive the count negative.
      lock (mInternalGotFocusRegisterLock)
      {
        if (mInternalGotFocusRegisterCount > 0)
        {
          mInternalGotFocusRegisterCount--;
          if (mInternalGotFocusRegisterCount == 0)
          {
            // A new delegate instance still removes the registered one, because delegates compare
            // equal when they have the same target and method.
            InternalGotFocus -= new HtmlElementEventHandler(InternalGotFocusHandler);
          }
        }
      }
    }

    /// <summary>
    /// Override this method to handle got focus events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void InternalGotFocusHandler(object sender, HtmlElementEventArgs args)
    {
      // The value is snapshotted before GotFocus handlers run, so the snapshot is taken even if a
      // handler changes the value.
      GotFocusValue = Value;
      FireEvent(GotFocusEvent, EventArgs.Empty);
    }

    /// <summary>
    /// Support for the UserModified event.
    /// </summary>
    public override GenericEventsSupport GenericEventsSupport
    {
      get
      {
        // Reports no generic event support, so the UserModified behaviour comes from the focus
        // handlers in this class.
        return GenericEventsSupport.None;
      }
    }

    protected void RegisterInternalLostFocusEvent()
    {
      lock (mInternalLostFocusRegisterLock)
      {
        if (mInternalLostFocusRegisterCount == 0)
        {
          // Blur counterpart of the got-focus registration, attached on the first of any LostFocus
          // or UserModified subscription.
          InternalLostFocus += new HtmlElementEventHandler(InternalLostFocusHandler);
        }
        mInternalLostFocusRegisterCount++;
      }
    }

    protected void UnregisterInternalLostFocusEvent()
    {
      lock (mInternalLostFocusRegisterLock)
      {
        if (mInternalLostFocusRegisterCount > 0)
        {
          // The count only goes down from a positive value, and the handler is removed when it
          // reaches zero.
          mInternalLostFocusRegisterCount--;
          if (mInternalLostFocusRegisterCount == 0)
          {
            InternalLostFocus -= new HtmlElementEventHandler(InternalLostFocusHandler);
          }
        }
      }
    }

    /// <summary>
    /// Override this method to handle lost focus events.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void InternalLostFocusHandler(object sender, HtmlElementEventArgs args)
    {
      // Ordinal string inequality. For example, "abc" at focus and "abd" at blur raise
      // UserModified. A null snapshot (no focus seen) against a non-null value also counts as a
      // change.
      if (Value != GotFocusValue)
      {
        // UserModified is raised before LostFocus, so LostFocus handlers run after UserModified
        // handlers.
        OnUserModified(EventArgs.Empty);
      }
      FireEvent(LostFocusEvent, EventArgs.Empty);
    }

    /// <summary>
    /// Shared counter for all property-change-driven events. The first subscription attaches the
    /// native onpropertychange handler.
    /// </summary>
    protected void RegisterInternalPropertyChangeEvent()
    {
      lock (mInternalPropertyChangeRegisterLock)
      {
        if (mInternalPropertyChangeRegisterCount == 0)
        {
          InternalPropertyChange += new HtmlElementEventHandler(InternalPropertyChangeHandler);
        }
        ++mInternalPropertyChangeRegisterCount;
      }
    }

    /// <summary>
    /// Detaches the native handler only when the last dependent subscription is removed.
    /// </summary>
    protected void UnregisterInternalPropertyChangeEvent()
    {
      lock (mInternalPropertyChangeRegisterLock)
      {
        if (mInternalPropertyChangeRegisterCount > 0)
        {
          --mInternalPropertyChangeRegisterCount;
          if (mInternalPropertyChangeRegisterCount == 0)
          {
            InternalPropertyChange -= new HtmlElementEventHandler(InternalPropertyChangeHandler);
          }
        }
      }
    }

    /// <summary>
    /// This method handles internal property change events and
    /// raises the associated virtual event based on which property
    /// changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    protected virtual void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs args)
    {
      // Property changes without a name are ignored entirely.
      string propertyName = args.PropertyName;
      if (propertyName != null)
      {
        // Names are compared in lower case, so "innerHTML" and "innerhtml" both match. Properties
        // other than the three listed raise nothing.
        switch (propertyName.ToLower())
        {
          case "innerhtml":
            FireEvent(InnerHtmlChangedEvent, EventArgs.Empty);
            break;
          case "innertext":
            // The native event arguments are forwarded here, unlike the other branches, which pass
            // EventArgs.Empty.
            FireEvent(InnerTextChangedEvent, args);
            FireEvent(ChangeEvent, args);
            break;
          case "style.visibility":
            FireEvent(VisibleChangedEvent, EventArgs.Empty);
            // Visible is re-read from the computed style after the change, which decides whether
            // Shown or Hidden follows VisibleChanged.
            if (Visible)
            {
              FireEvent(ShownEvent, EventArgs.Empty);
            }
            else
            {
              FireEvent(HiddenEvent, EventArgs.Empty);
            }
            break;
        }
      }
    }

    /// <summary>
    /// Fires the user modified event.
    /// </summary>
    /// <param name="args">Generic event args.</param>
    protected virtual void OnUserModified(EventArgs args)
    {
      // Virtual so subclasses can change how or whether UserModified is raised; the blur handler
      // calls it on a detected change.
      FireEvent(UserModifiedEvent, args);
    }

    #endregion
   

    #region Obsolete Backwards compatibility methods

    /// <summary>
    /// Gets the value for the provided attribute.
    /// </summary>
    /// <param name="attribName">The attribute to examine.</param>
    /// <param name="attribValue">The resulting value.</param>
    /// <returns>True if the attribute was found, false otherwise.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetAttributeValue(string attribName, out string attribValue)
    {
      // Returns true only for a value with non-whitespace content. A missing attribute and an
      // attribute of only spaces both return false, while the out value still holds what
      // GetAttribute returned.
      attribValue = this.GetAttribute(attribName);
      return !string.IsNullOrWhiteSpace(attribValue);
    }

    /// <summary>
    /// Gets the ID attribute value for this element.
    /// </summary>
    /// <param name="id">The Id retrieved.</param>
    /// <returns>True if the attribute was found, false otherwise.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetId(out string id)
    {
      // Starts as an empty string, so the out value is never null, even when the attribute is
      // missing.
      id = string.Empty;

      var attributeValue = NativeElement.getAttribute(ID_ATTRIB, 0);
      // Both DBNull and null count as absent. Any other value is converted with ToString.
      if ((attributeValue is DBNull) || (attributeValue == null))
      {
        return false;
      }
      id = attributeValue.ToString();
      return true;
    }

    /// <summary>
    /// Gets the className attribute value for this element.
    /// </summary>
    /// <param name="className">The class retrieved.</param>
    /// <returns>True if the attribute was found, false otherwise.</returns>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetClass(out string className)
    {
      // The native className is assigned first, so it is what callers receive when the
      // getAttribute lookup then reports no value.
      className = NativeElement.className;
      // The className attribute name is queried with flag 0. A DBNull or null result returns false
      // and leaves the className property value in the out parameter.
      var attributeValue = NativeElement.getAttribute(CLASS_ATTRIB, 0);
      if ((attributeValue is DBNull) || (attributeValue == null))
      {
        return false;
      }

      className = attributeValue.ToString();
      return true;
    }

    #endregion
  }
}
