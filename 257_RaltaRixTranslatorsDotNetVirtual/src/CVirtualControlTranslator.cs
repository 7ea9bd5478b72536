/*
 * Bridges a .NET Component tracked by the broker to the IVirtualControl remoting interface. The
 * constructor registers the translator with CVirtualBroker. The broker then maps ObjectUri ids
 * back to live objects and supplies the translator id used for event routing. Query methods
 * resolve o.Id through the broker, and the Xray members also look up a Ghost record for the
 * resolved object. The ThrowEvent family sends notifications outward: each one checks that the
 * object has a top-level window, then builds an IpcUri from the process, broker, translator and
 * object ids to find an IThrowEvent in the invoke service's event collection. Most control members
 * are virtual, so derived translators can replace them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Xray;
using Torrovio.Xray.DotNet;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Virtual.Interfaces;
using Newtonsoft.Json;

namespace RaltaRix.Translators.DotNet.Virtual
{
    /// <summary>
    /// Acts both as the IVirtualControl endpoint and as its own ITranslatorTypes entry.
    /// GetTranslator hands back this same instance for every object it supports, so one translator
    /// object answers for all supported components.
    /// </summary>
    public class CVirtualControlTranslator : IVirtualControl, ITranslatorTypes
    {
        /// <summary>
        /// Shared by nearly every member: it turns ObjectUri ids into live objects, Torrovio ids,
        /// Xray answers and top-level window handles.
        /// </summary>
        protected CVirtualBroker mVirtualBroker;
        /// <summary>
        /// The source of the event collection that ThrowEvent and GetThrowEvent query to find a
        /// remote event sink.
        /// </summary>
        protected IInvokeManagementService mInvokeManagementService;

        /// <summary>
        /// A read-only view of mVirtualBroker; the class body uses this property and the field
        /// interchangeably.
        /// </summary>
        public CVirtualBroker Broker
        {
            get { return mVirtualBroker; }
        }

        /// <summary>
        /// Constructs a new Virtual Control Translator.
        /// </summary>
        public CVirtualControlTranslator(CVirtualBroker virtualBroker,
                                         IInvokeManagementService invokeManagementService)
        {
            // Both references are stored before AddTranslator runs, so they are already set once
            // the broker holds this translator. A null virtualBroker makes the AddTranslator call
            // below throw.
            mVirtualBroker = virtualBroker;
            mInvokeManagementService = invokeManagementService;

            // This registration is what GetThrowEvent relies on when it asks
            // Broker.GetTranslatorId(this). In a derived class it runs from the base constructor,
            // before the derived constructor body executes.
            mVirtualBroker.AddTranslator(this);
        }

        public virtual bool Supports(object o)
        {
            // Null is never supported, so GetTranslator returns null and the two type-name getters
            // return an empty string for it.
            if (o == null) return false;
            // Any System.ComponentModel.Component qualifies, which covers both visual controls and
            // non-visual components; an override can narrow this.
            if (o is Component) return true;
            return false;
        }

        public virtual CVirtualControlTranslator GetTranslator(object o)
        {
            // Returns this instance rather than a new translator, so all supported objects share
            // the same broker and invoke-service references.
            if (Supports(o))
                return this;
            return null;
        }

        public virtual string VirtualInterfaceTypeName(object o)
        {
            // The value is an assembly-qualified "Type, Assembly" string naming the interface that
            // the remote side exposes for this object.
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualControl, RaltaRix.Virtual.Interfaces";
            // An empty string, not null, marks an unsupported object, both here and in
            // TargetTypeName.
            return string.Empty;
        }
        
        public virtual string TargetTypeName(object o)
        {
            // Names the adapter-side class paired with IVirtualControl, using the same "Type,
            // Assembly" form and the same Supports check as the interface name above.
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualControl, RaltaRix.Adapters.Virtual";
            return string.Empty;
        }
        /// <summary>
        /// Called to determine if direct highlighting is supported for a given control.
        /// Targets that have native highlighting support may override this.
        /// </summary>
        public virtual bool GetSupportsDirectHighlighting(ref ObjectUri o)
        {
            // The base answer is false for every o; because the ObjectUri is passed in, an
            // override can decide per object.
            return false;
        }

        #region IVirtualControl Members

        /// <summary>
        /// These four capability answers are fixed and ignore o: screen rectangle and top-level
        /// activation are reported as supported, while control-at-point and dynamic discovery are
        /// reported as not supported. None of the four is virtual, so a derived class cannot
        /// override them.
        /// </summary>
        public bool GetNativeSupportsScreenRectangle(ref ObjectUri o)
        {
            return true;
        }

        public bool GetCanActivateTopLevelForm(ref ObjectUri o)
        {
            return true;
        }

        public bool GetSupportsGetControlAtPoint(ref ObjectUri o)
        {
            return false;
        }

        public bool GetSupportsDynamicTargetDiscovery(ref ObjectUri o)
        {
            return false;
        }

        public bool GetXrayInUse(ref ObjectUri o)
        {
            // The answer comes from the broker for this particular ObjectUri; the translator keeps
            // no Xray state of its own.
            return mVirtualBroker.XrayGetEnabled(ref o);
        }

        /// <summary>
        /// Get a Uri for the container ghost control of a Xray discovered control (empty if control has no container)
        /// </summary>
        public string GetXrayContainerUniqueIdentifier(ref ObjectUri o)
        {
            // The Ghost lookup goes from the broker id to the live object and then to GhostList; a
            // null at either step leads to the empty string below.
            Ghost ghost = GetGhost(o);
            if (ghost != null)
            {
                return ghost.ContainerControlIdentifier.Value;
            }
            // The empty string covers both an unknown id and an object with no Ghost record, so a
            // caller cannot tell these two cases apart.
            return string.Empty;
        }

        /// <summary>
        /// Get an identifier for the container control of a Xray discovered control.
        /// </summary>
        public string GetXrayContainerUniqueIdentifierNativePropertyName(ref ObjectUri o)
        {
            Ghost ghost = GetGhost(o);
            if (ghost != null)
            {
                return ghost.ContainerControlIdentifierNativePropertyName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Get information on where to find the given control within its container.
        /// </summary>
        public string GetXrayRelativePositions(ref ObjectUri o)
        {
            Ghost ghost = GetGhost(o);
            if (ghost != null)
            {
                // Produces one comma-separated string in Top, Left, Bottom, Right order. For
                // example, a ghost with top 10, left 5, bottom 30 and right 80 gives "Top=10,
                // Left=5, Bottom=30, Right=80".
                return string.Format("Top={0}, Left={1}, "+
                              "Bottom={2}, Right={3}",
                              ghost.TopRelativePosition.Value, ghost.LeftRelativePosition.Value, 
                              ghost.BottomRelativePosition.Value, ghost.RightRelativePosition.Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Get information on how to navigate into the control from its container.
        /// </summary>
        public string GetXrayAttributePath(ref ObjectUri o)
        {
            Ghost ghost = GetGhost(o);
            if (ghost != null)
            {
                // AttributePath is returned as stored, so a null value on the Ghost passes through
                // as null; only a missing Ghost becomes an empty string.
                return ghost.AttributePath;
            }
            return string.Empty;
        }

        /// <summary>
        /// A shared lookup for the four Xray getters; it takes o without ref because it only reads
        /// o.Id.
        /// </summary>
        private Ghost GetGhost(ObjectUri o)
        {
            // The broker is the only map from remote ids to live objects. An unknown id yields
            // null, and then no Ghost is searched.
            object obj = Broker.GetObjectFromId(o.Id);
            if (obj != null)
            {
                // GhostList is queried with the live object, not the id, so the Ghost found
                // depends on which object the broker resolved.
                return GhostList.GetGhost(obj);
            }
            return null;
        }

        public virtual void Activate(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void Attach(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Every event in this class has empty add and remove accessors. Subscribing stores nothing
        /// and the base class never raises the event; a derived translator can override both
        /// accessors to wire a real event.
        /// </summary>
        public virtual event VirtualTorrovioIdChangedEventDelegate TorrovioIdChanged
        {
            add { }
            remove { }
        }

        public virtual event VirtualDiscoveredEventDelegate DiscoveredEventFired
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate HierarchyModified
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate Click
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate Clicking
        {
            add { }
            remove { }
        }

        public virtual event VirtualCutCopyPasteEventDelegate Copy
        {
            add { }
            remove { }
        }

        public virtual event VirtualCutCopyPasteEventDelegate Cut
        {
            add { }
            remove { }
        }

        public virtual void Detach(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual event VirtualEventDelegate DoubleClick
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate DoubleClicking
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate EnabledChanged
        {
            add { }
            remove { }
        }

        public virtual void Focus(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual int GetBottom(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual Rectangle GetBounds(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual Rectangle GetClientRectangle(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual bool GetEnabled(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetFileReferences(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual bool GetFocused(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual int GetHeight(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetId(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the TorrovioId for the control.
        /// </summary>
        public virtual int GetTorrovioId(ref ObjectUri o)
        {
            // The Torrovio id is looked up from the live object, so the ObjectUri id must first be
            // turned into that object.
            ulong objectId = o.Id;
            object obj = Broker.GetObjectFromId(objectId);
            if (obj != null)
                return Broker.GetTorrovioId(obj);
            // Zero is the fallback when the broker cannot resolve the id, so callers get 0 instead
            // of an exception.
            return 0;
        }

        /// <summary>
        /// Gets a GUID that uniquely identifies the Xray discovered control.
        /// </summary>
        public virtual string GetXrayGuid(ref ObjectUri o)
        {
            // The Xray GUID here and the clone flag below both come straight from the broker keyed
            // by the ObjectUri. GetTorrovioId, by contrast, goes through the live object.
            return Broker.XrayGetGuid(ref o);
        }

        /// <summary>
        /// Returns true if the control is an Xray clone of a real Winforms Control.
        /// </summary>
        public virtual bool GetIsXrayClone(ref ObjectUri o)
        {
            return Broker.XrayIsClone(ref o);
        }

        public virtual ObjectUri[] GetLabels(ref ObjectUri o, ObjectUri[] peers, LocationMode mode, int tolerance)
        {
            throw new NotImplementedException();
        }

        public virtual int GetLeft(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetName(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual int GetRight(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual Rectangle GetScreenRectangle(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetText(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetTextBuffer(ref ObjectUri o, int bufferSize)
        {
            throw new NotImplementedException();
        }

        public virtual int GetTop(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Provides information on all control properties.
        /// </summary>
        public virtual string GetPropertyValues(ref ObjectUri o)
        {
            // The base translator reports an empty string, never null, for every object; an
            // override can supply real property data.
            return string.Empty;
        }

        public virtual string GetVirtualClassName(ref ObjectUri o)
        {
            ulong objectId = o.Id;
            object obj = mVirtualBroker.GetObjectFromId(objectId);
            // Returns the short runtime type name without its namespace, taken from the
            // most-derived type. For example, a System.Windows.Forms.Button subclass named
            // MyButton gives "MyButton".
            return obj.GetType().Name;
        }

        public virtual int GetWindowHandle(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual bool GetVisible(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual int GetWidth(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual event VirtualEventDelegate GotFocus
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate Hidden
        {
            add { }
            remove { }
        }

        public virtual void Hide(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual event VirtualKeyEventDelegate KeyDown
        {
            add { }
            remove { }
        }

        public virtual event VirtualKeyPressEventDelegate KeyPress
        {
            add { }
            remove { }
        }

        public virtual event VirtualKeyEventDelegate KeyUp
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate LostFocus
        {
            add { }
            remove { }
        }

        public virtual event VirtualMouseEventDelegate MouseDown
        {
            add { }
            remove { }
        }

        public virtual event VirtualMouseEventDelegate MouseUp
        {
            add { }
            remove { }
        }

        public virtual event VirtualCutCopyPasteEventDelegate Paste
        {
            add { }
            remove { }
        }

        public virtual void PerformClick(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformClickXY(ref ObjectUri o, int x, int y)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformDoubleClick(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformDoubleClickXY(ref ObjectUri o, int x, int y)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformRightClick(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void PerformRightClickXY(ref ObjectUri o, int x, int y)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousClick(ref ObjectUri o, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousClickXY(ref ObjectUri o, int x, int y, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousDoubleClick(ref ObjectUri o, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousDoubleClickXY(ref ObjectUri o, int x, int y, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousRightClick(ref ObjectUri o, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual bool PerformSynchronousRightClickXY(ref ObjectUri o, int x, int y, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual event VirtualEventDelegate RightClick
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate RightClicking
        {
            add { }
            remove { }
        }

        public virtual void SendKeys(ref ObjectUri o, string keys, string semaphore)
        {
            throw new NotImplementedException();
        }

        public virtual void SetBounds(ref ObjectUri o, ref Rectangle value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetEnabled(ref ObjectUri o, bool value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetHeight(ref ObjectUri o, int value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetLeft(ref ObjectUri o, int value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetText(ref ObjectUri o, string value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetTop(ref ObjectUri o, int value)
        {
            throw new NotImplementedException();
        }

        public virtual void SetVisible(ref ObjectUri o, bool value)
        {
            throw new NotImplementedException();
        }

        public virtual IVirtualControl[] GetUntrackedChildControls(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual IVirtualControl[] GetControlAtPointWithMissingAncestry(ref ObjectUri o, int x, int y, bool includeNestedControls)
        {
            throw new NotImplementedException();
        }

        public IVirtualControl GetControlAtPoint(ref ObjectUri o, int x, int y)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Called to highlight a given object via Torrovio driven highlighting implementation.
        /// </summary>
        public virtual void Highlight(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void UnHighlight(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void SetWidth(ref ObjectUri o, int value)
        {
            throw new NotImplementedException();
        }

        public virtual void Show(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void ShowContextMenu(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void ShowContextMenuXY(ref ObjectUri o, int x, int y)
        {
            throw new NotImplementedException();
        }

        public virtual event VirtualEventDelegate Shown
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate TextChanged
        {
            add { }
            remove { }
        }

        public virtual event VirtualEventDelegate VisibleChanged
        {
            add { }
            remove { }
        }

        public virtual string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events)
        {
            throw new NotImplementedException();
        }

        public virtual string GetMembersJsonByType(ref ObjectUri o, string typeName, bool properties, bool methods, bool events)
        {
            throw new NotImplementedException();
        }

        public virtual string GetNativeType(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual string GetNativeVersion(ref ObjectUri o)
        {
            throw new NotImplementedException();
        }

        public virtual void SubscribeToEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            throw new NotImplementedException();
        }

        public virtual void UnsubscribeFromEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            throw new NotImplementedException();
        }

        public virtual string GetProperty(ref ObjectUri o, ulong handle, string propertyName)
        {
            throw new NotImplementedException();
        }

        public virtual string GetStaticProperty(ref ObjectUri o, string typeName, string propertyName)
        {
            throw new NotImplementedException();
        }

        public virtual string SetProperty(ref ObjectUri o, ulong handle, string propertyName, string valueJson)
        {
            throw new NotImplementedException();
        }

        public virtual string SetStaticProperty(ref ObjectUri o, string typeName, string propertyName, string valueJson)
        {
            throw new NotImplementedException();
        }

        public virtual string InvokeMethod(ref ObjectUri o, ulong handle, string methodName, string paramsJson)
        {
            throw new NotImplementedException();
        }

        public virtual string InvokeStaticMethod(ref ObjectUri o, string typeName, string methodName, string paramsJson)
        {
            throw new NotImplementedException();
        }

        public virtual string CreateRemoteInstance(ref ObjectUri o, string typeName, string paramsJson)
        {
            throw new NotImplementedException();
        }

        public virtual string GetIndexValue(ref ObjectUri o, ulong handle, string paramsJson)
        {
            throw new NotImplementedException();
        }

        public virtual void DereferenceObject(ref ObjectUri o, ulong handle)
        {
            throw new NotImplementedException();
        }

        #endregion  

        #region Event Methods

        /// <summary>
        /// Raises a named remote event with no payload and reports whether it was delivered. Every
        /// overload below follows the same shape. False is returned when the object has no
        /// top-level window, when no collection or IThrowEvent is found, or when any exception
        /// occurs; exceptions are swallowed, so the caller never sees them.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName)
        {
            bool throwEvent = false;

            try
            {
                // An object whose top-level window handle is IntPtr.Zero is skipped entirely, so
                // events are raised only for objects the broker can place under a window.
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    // The collection fetched here is only tested for null; GetThrowEvent fetches
                    // it again and does the actual lookup.
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        // True comes back only when the IThrowEvent call itself returns true;
                        // finding the interface is not enough.
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent();
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// Follows the same flow as the parameterless overload and passes one integer through to
        /// the IThrowEvent.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, int param1)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(param1);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// A string payload overload, usable for serialized data such as JSON; its checks and its
        /// fallback to false are the same as above.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, string param1)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(param1);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// A two-integer payload; the pair is forwarded in the order given.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, int param1, int param2)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(param1, param2);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// Row, column and a path string are forwarded unchanged to the IThrowEvent.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, int row, int column, string path)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(row, column, path);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// The TreeNodeId payload is forwarded as is, with no check on its content.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, TreeNodeId nodeId)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(nodeId);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// A date-range payload; start and end are passed in order, and nothing checks that start
        /// comes before end.
        /// </summary>
        public bool ThrowEvent(ulong objectId, string eventName, DateTime start, DateTime end)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(start, end);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;        
        }

        /// <summary>
        /// The key code and the three modifier flags are forwarded together. For example, a
        /// Ctrl+Shift combination arrives as shift=true, control=true, alt=false.
        /// </summary>
        public bool ThrowKeyEvent(ulong objectId, string eventName, int key, bool shift, bool control, bool alt)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(key, shift, control, alt);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// The button, click count and x/y coordinates are forwarded unchanged; no coordinate
        /// conversion happens here.
        /// </summary>
        public bool ThrowMouseEvent(ulong objectId, string eventName, MouseButton button, int clicks, int x, int y)
        {
            bool throwEvent = false;

            try
            {
                if (Broker.GetTopLevelHwndForObject(objectId) != IntPtr.Zero)
                {
                    IEventCollection collection = mInvokeManagementService.EventCollection();
                    if (collection != null)
                    {
                        IThrowEvent throwEventFunctions = GetThrowEvent(objectId, eventName);
                        if (throwEventFunctions != null)
                            throwEvent = throwEventFunctions.ThrowEvent(button, clicks, x, y);
                    }
                }
            }
            catch (Exception)
            {
            }

            return throwEvent;
        }

        /// <summary>
        /// Builds the remote address of the event sink and finds its IThrowEvent. It returns null
        /// when the invoke service is null, when the collection is null, or when the registered
        /// interface is not an IThrowEvent.
        /// </summary>
        private IThrowEvent GetThrowEvent(ulong objectId, string eventName)
        {
            ulong brokerId = Broker.BrokerId;
            // The address combines this process id, the broker id, this translator's
            // broker-assigned id and the object id, in the order the IpcUri constructor takes
            // them.
            ulong processId = (ulong)Kernel.GetCurrentProcessId();
            // Relies on this translator having been registered with AddTranslator in the
            // constructor.
            ulong translatorId = Broker.GetTranslatorId(this);

            Torrovio.Remoting.IpcUri uri = new Torrovio.Remoting.IpcUri(processId, brokerId, translatorId, objectId);

            IThrowEvent func = null;
            if (mInvokeManagementService == null)
                return func;

            IEventCollection collection = mInvokeManagementService.EventCollection();
            if (collection != null)
            {
                // The "as" cast turns an interface of another kind into null instead of throwing,
                // so a mismatched registration simply means no event is raised.
                IThrowEvent result = collection.GetEventInterface(uri, eventName) as IThrowEvent;
                if (result != null)
                {
                    func = result;
                }
            }
            return func;
        }

        #endregion

        /// <summary>
        /// In the base class, both hooks leave o untouched and attach or detach nothing; a derived
        /// translator can override them to hook the component's own events.
        /// </summary>
        public virtual void SubscribeToEvents(object o)
        { }

        public virtual void UnSubscribeToEvents(object o)
        { }

    }
}
