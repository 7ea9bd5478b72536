/*
 * Represents a browser's top-level window as a form target and uses its custom window messages to
 * bring up and feed the single VirtualBrowserTarget kept on the adapter's HTML matching service.
 * Initialize must run first, because it stores the broker, invoke service and names that the
 * message handler later passes on. The first custom message arrives while no virtual browser is
 * registered and is treated as a handshake whose LParam is the messaging host window; that message
 * creates, initializes and registers the virtual browser. Every later message is handed to that
 * browser to parse.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
  [Designer("RaltaRix.Adapters.Web.WebBase.Design.BrowserWindowTargetDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
  public class BrowserWindowTarget : RaltaRix.Adapters.Windows.Targets.Form, IBrowserWindow
  {
    #region Private Fields

    private IVirtualBroker mVirtualBroker;
    private WindowsMessageInvokeManagementService mInvokeManagementService;
    private string mBrowserName;
    private string mDocumentWindowContainerClassName;
    private DateTime mCreationDateTime;

    #endregion Private Fields

    #region Methods

    /// <summary>
    /// Stores the collaborators before base.Initialize(hwnd) attaches the window, so they are set
    /// for any message that follows; CreationDateTime is the local time of this call.
    /// </summary>
    public void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService invokeManagementService, string browserName, string documentWindowContainerClassName)
    {
      mVirtualBroker = broker;
      mInvokeManagementService = invokeManagementService;
      mBrowserName = browserName;
      mDocumentWindowContainerClassName = documentWindowContainerClassName;
      mCreationDateTime = DateTime.Now;
      base.Initialize(hwnd);
    }

    #endregion Methods

    #region Properties

    public string BrowserName
    {
      get { return mBrowserName; }
    }

    public string DocumentContainerWindowClassName
    {
      get { return mDocumentWindowContainerClassName; }
    }

    public DateTime CreationDateTime
    {
      get { return mCreationDateTime; }
    }

    public int NativeWindowId => 0;

    #endregion Properties

    #region Overridden Methods

    /// <summary>
    /// Routing depends on whether the matching service already holds a virtual browser, so the same
    /// kind of message serves first as the handshake and afterwards as data.
    /// </summary>
    public override void OnCustomMessageReceived(ref Message m)
    {
      const string methodName = $"{nameof(BrowserWindowTarget)}.{nameof(OnCustomMessageReceived)}";
      IUniversalHtmlMatchingService matchingService = HtmlUtilities.GetUniversalHtmlMatchingService(Adapter);

      if (matchingService.VirtualBrowser == null)
      {
        Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                               string.Format("{0}: Message is messaging host sync message.  " +
                                             "LParam (messaging host HWND)=0x{1:X}",
                                             methodName, WindowHelper.HwndToString(m.LParam)));

        //Indicate that the handshake is complete
        m.Result = new IntPtr(1);

        VirtualBrowserTarget virtualBrowser = matchingService.VirtualBrowser;
        if (virtualBrowser == null)
        {
          Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
            string.Format("{0}: Creating singleton VirtualBrowserTarget", methodName));
          // A failed creation only logs an error, and the reply has already marked the handshake
          // complete; VirtualBrowser stays null, so the next custom message takes this branch
          // again and retries.
          VirtualBrowserTarget newVirtualBrowser = TargetContainer.CreateTarget(typeof(VirtualBrowserTarget)) as VirtualBrowserTarget;
          if (newVirtualBrowser != null)
          {
            ((VirtualControlContainer)newVirtualBrowser).Initialize(m.LParam, mVirtualBroker, mInvokeManagementService, GenericEventsSupport.Native); // set the flg to Generic Events
            // Registering only after Initialize means later messages reach the else branch only
            // once the browser is bound to the LParam handle, broker and invoke service.
            matchingService.VirtualBrowser = newVirtualBrowser;
            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
              string.Format("{0}: Singleton VirtualBrowserTarget created and registered", methodName));
          }
          else
          {
            Diagnostic.TraceError(TraceCategory.WEB, Adapter, this,
              string.Format("{0}: Unable to create singleton VirtualBrowserTarget", methodName));
          }
        }
      }
      else
      {
        Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                               string.Format("{0}: Message is virtual control message LParam (shared memory handle)=0x{1:X}",
                               methodName, WindowHelper.HwndToString(m.LParam)));
        // Here LParam is treated as a shared memory handle; parsing gets false and a fresh
        // IdleChange, and any change it reports back is not used here.
        ICustomMessageHandler messageHandler = matchingService.VirtualBrowser;
        IdleChange idleChange = default;
        messageHandler.ParseMessage(ref m, false, ref idleChange);
      }
    }
    #endregion Overridden Methods
  }
}
