/*
 * Base element for Siebel objects hosted in an HTML page, linking the HTML element to a
 * cross-process proxy of type T. Initialize runs the HTML base setup, derives an IPC URI from the
 * object window's handle, builds an object URI from its id, keeps the server as container and
 * creates the T proxy through the container's invoke manager. While the object window exists, its
 * custom window messages are routed to OnCustomMessageReceived for derived classes to override.
 * The subscription is added when the window is found and removed when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using HtmlDocument = RaltaRix.Adapters.Web.HtmlDocument;
namespace RaltaRix.Adapters.Siebel.SiebelCommon
{
  public class SiebelObjectElement<T> : HtmlObjectElement
  {
    protected T mVirtualInterface;
    protected IpcUri mUri;
    protected ObjectUri mObjectUri;
    protected IVirtualControlContainer mContainer;
    public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServerVirtualContainer server, HtmlBrowser browser, HtmlDocument document, object nativeObject, object siebelObject)
    {
      base.Initialize(adapter, process, server, browser, document, nativeObject);
      mUri = IpcUri.GetUriForBroker(ObjectWindow.Handle);
      mObjectUri = new ObjectUri(mUri.ObjectId);
      mContainer = server;
      // Order matters here: mObjectUri needs mUri, and the proxy reads its invoke manager from
      // mContainer, so each value is assigned before it is used.
      mVirtualInterface = RaltaRixIPCProxy.CreateProxy<T>(mUri, mContainer.ContainerHelper.InvokeManager as IInvokeManagementService, true, false);// Create the proxy instance for the T interface implemented by the ObjectWindow.
    }
    /// <summary>
    /// Readonly, so derived classes share one list whose reference is never replaced.
    /// </summary>
    private readonly List<object> mSubscribedEvents = new List<object>();
    protected IWindow ObjectWindow
    {
      get
      {
        // Returns null instead of throwing; a null window or any exception from the base getter is
        // only traced at verbose level.
        IWindow object_window = null;
        try
        {
          object_window = base.ObjectWindow;
          if (object_window == null)
            Diagnostic.TraceVerbose(String.Format("ObjectWindow is null:{0}", Name));
        }
        catch (Exception err)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, "SiebelObjectElement.ObjectWindow exception.  The following error will be ignored.");
          Diagnostic.TraceVerbose(TraceCategory.WEB, err.Message);
        }
        return object_window;
      }
    }
    protected override void OnObjectWindowDisposed(object sender, EventArgs e)
    {
      // Unhooks the handler before base disposal runs; a sender that is not an IWindow only
      // produces a warning, and base handling still proceeds.
      if (sender is IWindow)
        ((IWindow)sender).CustomMessageReceived -= OnCustomMessageReceived;
      else
        Diagnostic.TraceWarning(TraceCategory.ADAPTERS, "SiebelObjectElement.OnObjectWindowDisposed: Unable to unsubscribe OnCustomMessageReceived because sender is not an IWindow");
      base.OnObjectWindowDisposed(sender, e);
    }
    protected override void OnObjectWindowFound(IWindow window)
    {
      string message = String.Format("SiebelObjectElement.OnObjectWindow found, {0}", window);
      Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, message);
      // Pairs with the unsubscribe in OnObjectWindowDisposed so each found window is hooked once
      // and released on disposal.
      window.CustomMessageReceived += OnCustomMessageReceived;
      base.OnObjectWindowFound(window);
    }
    protected List<object> SubscribedEvents
    {
      get { return mSubscribedEvents; }
    }
    /// <summary>
    /// Empty by default; the message is passed by ref so an override can inspect or change it.
    /// </summary>
    protected virtual void OnCustomMessageReceived(object sender, ref Message m)
    {
    }
  }
}
