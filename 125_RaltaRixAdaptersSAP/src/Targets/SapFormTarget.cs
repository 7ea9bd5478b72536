/*
 * Container target for an SAP form that relays session notifications from the broker as .NET
 * events, and reads its text and type string from the broker by window handle. Initialize forces
 * out-of-process events. When the broker implements IVirtualSapForm, it attaches three private
 * handlers that fire SessionUpdating, SessionUpdated and SessionReplaced. Subscribers are stored
 * under the three key objects through the base add and remove helpers.
 */
namespace RaltaRix.Adapters.SAP.Targets
{
using System;
using System.ComponentModel;
using Interfaces;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual;

[Designer("RaltaRix.Adapters.SAP.Design.SapFormDesigner,RaltaRix.Adapters.SAP.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
public class SapFormTarget : VirtualControlContainer
{
    /// <summary>
    /// Each key is a distinct object used only as an identity for AddEventHandler,
    /// RemoveEventHandler and FireEvent.
    /// </summary>
    protected readonly object SessionUpdatingEvent = new object();
    
    protected readonly object SessionUpdatedEvent = new object();
    
    protected readonly object SessionReplacedEvent = new object();
    
    public override void Initialize(IntPtr hwnd, RaltaRix.Virtual.Interfaces.IVirtualBroker broker, Torrovio.Remoting.WindowsMessageInvokeManagementService brokerInvokeManager,GenericEventsSupport genericEventsSupport = GenericEventsSupport.OutOfProcess)
    {
        base.Initialize(hwnd, broker, brokerInvokeManager, GenericEventsSupport.OutOfProcess); // ignore the genericEventsSupport passed in and use OutOfProcess instead.
        
        // With a broker that lacks IVirtualSapForm, no session events are ever raised and Text
        // returns an empty string.
        IVirtualSapForm iSapForm = mBroker as IVirtualSapForm;
        if (iSapForm != null)
        {
            iSapForm.SessionUpdated += OnSessionUpdated;
            iSapForm.SessionUpdating += OnSessionUpdating;
            iSapForm.SessionReplaced += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(OnSessionReplaced);            
        }
    }
    
    /// <summary>
    /// Notification that SAP info is being updated.
    /// </summary>
    public event EventHandler SessionUpdating
    {
        add { AddEventHandler(SessionUpdatingEvent, value); }
        remove { RemoveEventHandler(SessionUpdatingEvent, value); }
    }

    /// <summary>
    /// Notification that SAP info is updated.
    /// </summary>
    public event EventHandler SessionUpdated
    {
        add { AddEventHandler(SessionUpdatedEvent, value); }
        remove { RemoveEventHandler(SessionUpdatedEvent, value); }
    }

    /// <summary>
    /// Notification that a new SAP session (MODE) has been created, with our session id in the text area.
    /// </summary>
    public event EventHandler SessionReplaced
    {
        add { AddEventHandler(SessionReplacedEvent, value); }
        remove { RemoveEventHandler(SessionReplacedEvent, value); }
    }
    
    protected override Type GetInterfaceType()
    {
        return typeof(IVirtualSapForm);
    }

    private bool OnSessionUpdating() 
    {
        FireEvent(SessionUpdatingEvent, EventArgs.Empty);
        // Every session handler returns false after firing its event.
        return false;
    }
    
    private bool OnSessionUpdated() 
    {
        FireEvent(SessionUpdatedEvent, EventArgs.Empty);
        return false;
    }
    
    private bool OnSessionReplaced() 
    {
        FireEvent(SessionReplacedEvent, EventArgs.Empty);
        // If this target has no control yet and the parent's control exists and is created, it is
        // matched again against the parent's controls. A null parent control makes the
        // null-conditional comparison false and skips matching.
        if(Control == null && Parent.Control?.IsCreated == true)
        {
            MatchingService.MatchTarget(this, Parent.Control.Controls);
        }
        
        return false;
    }
    
    /// <summary>
    /// The .NET style type name we're mimicking.
    /// </summary>
    public string TypeString
    {
        get
        {
            if(mBroker != null) 
            {
                // The window handle's value becomes the object id, cast to ulong through Int64.
                RaltaRix.Virtual.Interfaces.ObjectUri iId = new RaltaRix.Virtual.Interfaces.ObjectUri((ulong)Handle.ToInt64());
                return mBroker.GetTypeString(ref iId);
            }
            else
                return string.Empty;
        }
    }
    
    public override string Text
    {
        get
        {
            IVirtualSapForm iSapForm = mBroker as IVirtualSapForm;
            if(iSapForm != null)
            {
                RaltaRix.Virtual.Interfaces.ObjectUri iId = new RaltaRix.Virtual.Interfaces.ObjectUri((ulong)Handle.ToInt64());
                // Text comes from the broker's session text on every read, while the setter passes
                // straight to base.
                return iSapForm.GetSessionText(ref iId);
            }
            else 
                return string.Empty;
        }
        set => base.Text = value;
    }

    public override void OnTargetCreated(VirtualTargetEventArgs args)
    {
        if (args.Target is VirtualControl vc)
        {
            // Since the root window itself and all it's descendents are already built by the OnSessionUpdating event handler in the bridge, the subsequent
            // calls to VirtualControlContainer.BuildVirtualControls won't have to do an IErrorBlanket.GetWindowBox.GetChildWindow.  For very large form,
            // after a modal dialog is posted, happens constantly (when the form gets re-parented) and each call to GetChildWindow can take a couple of seconds.
            // N.B. This is specific only to SapFormTarget.
            vc.SuppressIdleMatching = true;
        }
        // The flag is set before base.OnTargetCreated runs, so the base handler already sees idle
        // matching suppressed, and targets that are not VirtualControl pass through untouched.
        base.OnTargetCreated(args);
    }
}
}
