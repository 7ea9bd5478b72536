/*
 * Keeps a single tool window, held in a static field, that turns browser navigations into
 * navigation items for a Siebel navigation control at design time. InitializeForm creates the
 * window and Initialize binds it to a control. Initialize gets the designer host, naming and
 * change services from the control's site, subscribes to the target's Navigating event, and lists
 * the existing SiebelNavItem children in a tree keyed by their Data. While Cancel Navigation is
 * checked, each navigation is cancelled and then, through BeginInvoke, added as a new item inside
 * a designer transaction and opened for renaming. A named mutex is held while cancelling is on and
 * is released when the box is cleared, when the form closes, or when setup fails.
 */
namespace RaltaRix.Adapters.Web.SiebelOpenUI.Design;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.SiebelOpenUI.Controls;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Summary description for AddNavigationItemsForm.
/// </summary>
public partial class AddNavigationItemsForm : System.Windows.Forms.Form
{
  #region Initialization
  public AddNavigationItemsForm()
  {
    //
    // Required for Windows Form Designer support
    //
    this.InitializeComponent();

    // Sorted keeps the nodes in alphabetical order of their text; the designer code does not set
    // it.
    this.tvwItems.Sorted = true;
  }

  #endregion

  #region Public Methods

  public static void InitializeForm(SiebelNavControl navControl)
  {
    // If a form is already open, this call does nothing: it neither rebinds that form to
    // navControl nor shows it again.
    if ((mSingleton == null))
    {
      mSingleton = new AddNavigationItemsForm();
      AddNavigationItemsForm form = mSingleton;
      try
      {
        // Initialize can throw after BeginUpdate but before EndUpdate, so the catch below balances
        // the update, undoes any event subscriptions and mutex, clears the singleton and rethrows.
        form.Initialize(navControl);
      }
      catch
      {
        form.tvwItems.EndUpdate();
        if (form.mNavCancelMutex != null)
        {
          form.mNavCancelMutex.ReleaseMutex();
          form.mNavCancelMutex = null;
        }
        if (form.mControl != null)
        {
          form.mControl.Destroyed -= new EventHandler<ControlDestroyedEventArgs>(form.OnControlDestroyedOrDisposed);
          form.mControl.Disposed -= new EventHandler(form.OnControlDestroyedOrDisposed);
          if (form.mControl.NavTarget != null)
          {
            form.mControl.NavTarget.Navigating -= new SiebelNavControl.SiebelNavEventHandler(form.OnNavigating);
          }
        }
        mSingleton = null;
        form.Dispose();
        throw;
      }
      // Shown modeless, so the designer stays usable while navigations are captured.
      mSingleton.Show();
    }
  }

  public void Initialize(SiebelNavControl navControl)
  {
    this.tvwItems.BeginUpdate();

    #region Existing Control CleanUp
    // clean up previous nav control
    if (mControl != null)
    {
      this.mNavItemHash.Clear();
      this.tvwItems.Nodes.Clear();

      // unregister
      mControl.Destroyed -= new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyedOrDisposed);
      mControl.Disposed -= new EventHandler(OnControlDestroyedOrDisposed);

      if (mControl.NavTarget != null)
      {
        mControl.NavTarget.Navigating -= new SiebelNavControl.SiebelNavEventHandler(OnNavigating);
      }

      // Setting Checked can raise CheckedChanged, which starts a cancel on the old control; the
      // release that follows drops whatever mutex is held at that point.
      chkCancelNavigation.Checked = true;
      if (mNavCancelMutex != null)
      {
        mNavCancelMutex.ReleaseMutex();
        mNavCancelMutex = null;
      }

      mControl = null;
    }
    #endregion

    // navControl must not be null, because the check below dereferences it at once.
    this.mControl = navControl;

    // safety check
    if (mControl.NavTarget == null)
    {
      throw new System.ArgumentException("Navigation control is not attached to a target.");
    }

    // The cast is on Target, not NavTarget. Navigation cancelling starts here only when that
    // target is a SiebelOpenUINavTarget.
    SiebelOpenUINavTarget navTarget = mControl.Target as SiebelOpenUINavTarget;
    if (navTarget != null)
    {
      StartNavCancel();
    }

    // All three services come from the control's Site, so a control with no site fails here with a
    // null reference rather than ServiceNotAvailableException.
    mDesignerHost = (mControl.Site.GetService(typeof(IDesignerHost)) as IDesignerHost);
    if(mDesignerHost == null)
    {
      throw new ServiceNotAvailableException(typeof(IDesignerHost));
    }

    mNamingService = (mControl.Site.GetService(typeof(INamingService)) as INamingService);
    if(mNamingService == null)
    {
      throw new ServiceNotAvailableException(typeof(INamingService));
    }

    mComponentChangeService = (mControl.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService);
    if(mComponentChangeService == null)
    {
      throw new ServiceNotAvailableException(typeof(IComponentChangeService));
    }

    // register
    mControl.NavTarget.Navigating += new SiebelNavControl.SiebelNavEventHandler(OnNavigating);
    mControl.Destroyed += new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyedOrDisposed);
    mControl.Disposed += new EventHandler(OnControlDestroyedOrDisposed);

    // Keys are item Data values. An existing child with duplicate or null Data makes Add throw,
    // and InitializeForm's catch then tears the form down.
    mNavItemHash = new Dictionary<string, TreeNode>();

    // The child collection is locked while it is enumerated so that it cannot change during the
    // loop.
    lock (mControl.Controls.SyncRoot)
    {
      foreach(IControl child in mControl.Controls)
      {
        if(child is SiebelNavItem)
        {
          SiebelNavItem navItem = ((SiebelNavItem)child);
          TreeNode node = new TreeNode(navItem.Name);
          node.Tag = navItem;

          tvwItems.Nodes.Add(node);
          mNavItemHash.Add(navItem.Data, node);
        }
      }
    }

    this.tvwItems.EndUpdate();
  }

  #endregion

  #region Events

  /// <summary>
  /// When the box is unchecked, navigation goes ahead untouched. Otherwise it is cancelled, and the
  /// item is created later on the form's thread, after this handler has returned.
  /// </summary>
  private void OnNavigating(object sender, SiebelNavControl.SiebelNavEventArgs args)
  {
    if (chkCancelNavigation.Checked == true)
    {
      args.Cancel = true;
      this.BeginInvoke(new SiebelNavControl.SiebelNavEventHandler(OnNodeAdded), new object[] { sender, args });
    }
  }

  private void OnControlDestroyedOrDisposed(object sender, EventArgs args)
  {
    // just close ourselves
    this.Close();
  }

  [Obsolete]
  protected override void OnClosed(EventArgs e)
  {
    if (mNavCancelMutex != null)
    {
      mNavCancelMutex.ReleaseMutex();
      mNavCancelMutex = null;
    }

    if (mControl != null)
    {
      // unregister
      mControl.Destroyed -= new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyedOrDisposed);
      mControl.Disposed -= new EventHandler(OnControlDestroyedOrDisposed);

      if (mControl.NavTarget != null)
      {
        mControl.NavTarget.Navigating -= new SiebelNavControl.SiebelNavEventHandler(OnNavigating);
      }
    }

    mSingleton = null;

    base.OnClosed (e);
  }

  /// <summary>
  /// Runs through BeginInvoke from OnNavigating, so it always executes on the form's UI thread.
  /// </summary>
  private void OnNodeAdded(object sender, SiebelNavControl.SiebelNavEventArgs args)
  {
    string data = args.Data;
    
    // check if match rule already exists
    TreeNode node;
    // Navigation data that already has an item only selects and reveals the existing node. No
    // second item is created.
    if (mNavItemHash.ContainsKey(data))
    {
      node = mNavItemHash[data];
      tvwItems.SelectedNode = node;

      node.EnsureVisible();
      MessageBox.Show(this, "Navigation item already exists.", "Error");
      return;
    }

    string name;
    // The component is created through the designer host, so it belongs to the design container
    // before any of its data is set.
    SiebelNavItem item = GetSiebelNavItem(args, out name);

    //parent item to control
    SiebelOpenUINavTarget navTarget = mControl.Target as SiebelOpenUINavTarget;
    if (navTarget != null)
    {
      item.Attach(navTarget);
    }

    //ensure undo

    DesignerTransaction trans = mDesignerHost.CreateTransaction(string.Format("Create {0}", name));

    // initialize nav item
    item.Data = data;
    // Both Data and MatchData.Text receive the same raw navigation string, and Data becomes the
    // hash key below.
    item.MatchData.Text = data;

    //ensure undo and trigger model update
    PropertyDescriptor propDesc = TypeDescriptor.GetProperties(mControl)["Controls"];
    // The Changing/Changed pair around the Add lets the designer record undo and serialize the new
    // child as a change to the Controls property.
    mComponentChangeService.OnComponentChanging(mControl, propDesc);
    
    mControl.Controls.Add(item);
    mComponentChangeService.OnComponentChanged(mControl, propDesc, null, null);

    trans.Commit();

    // The tree is updated only after the transaction commits. Sort re-sorts the list even though
    // Sorted is already on.
    tvwItems.BeginUpdate();
    node = new TreeNode(item.Name);
    node.Tag = item;
    tvwItems.Nodes.Add(node);
    tvwItems.Sort();
    tvwItems.SelectedNode = node;

    node.EnsureVisible();
    mNavItemHash.Add(item.Data, node);
    tvwItems.EndUpdate();
    // Brings the form to the foreground so that the label edit started next receives keyboard
    // input.
    WindowHelper.SetForegroundWindow(this.Handle);

    // rename it 
    node.BeginEdit();
  }

  /// <summary>
  /// Names the new item after the stripped caption when one exists. If the caption is empty, or
  /// naming or creation throws ArgumentException, it falls back to a name generated from the
  /// SiebelNavItem type alone.
  /// </summary>
  private SiebelNavItem GetSiebelNavItem(SiebelNavControl.SiebelNavEventArgs args, out string name)
  {
    SiebelNavItem item;

    if (!string.IsNullOrEmpty(args.Caption))
    {
      try
      {
        //clean it up
        string caption = mNamingService.StripInvalidChars(args.Caption);

        name = mNamingService.CreateName(this.mControl.Site.Container, caption, typeof(SiebelNavItem));
        item = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
      }
      catch(ArgumentException)
      {
        //ok, make one up.
        name = mNamingService.CreateName(this.mControl.Site.Container, typeof(SiebelNavItem));
        item = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
      }
    }
    else
    {
      //ok, make one up.
      name = mNamingService.CreateName(this.mControl.Site.Container, typeof(SiebelNavItem));
      item = (SiebelNavItem)mDesignerHost.CreateComponent(typeof(SiebelNavItem), name);
    }

    return item;
  }

  /// <summary>
  /// e.Label is null when the edit is cancelled. A label equal to the current name is ignored. The
  /// hash is keyed by Data, so renaming leaves it intact.
  /// </summary>
  private void tvwItems_AfterLabelEdit(object sender, System.Windows.Forms.NodeLabelEditEventArgs e)
  {
    if(e.Node != null && e.Node.Tag is SiebelNavItem)
    {
      SiebelNavItem item = (SiebelNavItem)e.Node.Tag;

      if(e.Label != null && e.Label != item.Name)
      {
        try
        {
          // Setting Name can throw for an invalid or duplicate name, and that case only shows a
          // message.
          item.Name = e.Label;
          // The tree applies the new label only after this handler returns, so the re-sort is
          // deferred until the node text is current.
          this.BeginInvoke(new MethodInvoker(this.OnNodeUpdated));
        }
        catch(Exception)
        {
          MessageBox.Show(this, string.Format("Name {0} is not valid.", e.Label), "Error");
        }
      }
    }
  }

  private void OnNodeUpdated()
  {
    this.tvwItems.BeginUpdate();
    this.tvwItems.Sort();
    this.tvwItems.EndUpdate();
  }

  private void OnControlParentChanged(IControl control)
  {
    PropertyDescriptor propDesc = TypeDescriptor.GetProperties(control)["Parent"];
    mComponentChangeService.OnComponentChanged(control, propDesc, null, control.Parent);
  }

  private void chkCancelNavigation_CheckedChanged(object sender, EventArgs e)
  {
    string logPrefix = GetType().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;

    CheckBox cancelChkBox = sender as CheckBox;
    if (cancelChkBox != null)
    {
      // Checking the box calls StartNavCancel whatever the Target type, unlike Initialize, which
      // checks it first.
      if (cancelChkBox.Checked == true)
      {
        Diagnostic.TraceVerbose(logPrefix + ": CancelNavigation checkbox was checked. Calling StartNavCancel to create new mutex.");
        StartNavCancel();
      }
      else
      {
        if (this.mNavCancelMutex != null)
        {
          Diagnostic.TraceVerbose(logPrefix + ": CancelNavigation checkbox was NOT checked. Releasing mutex.");
          this.mNavCancelMutex.ReleaseMutex();
          this.mNavCancelMutex = null;
        }
      }
    }
  }

  #endregion

  #region Class Implementation

  /// <summary>
  /// A fresh Guid in each call keeps every mutex name different. The mutex is created already owned
  /// by this thread, and its name is passed to the target's StartNavCancel.
  /// </summary>
  private void StartNavCancel()
  {
    string logPrefix = GetType().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;

    // This Mutex is used so that we don't receive the Navigating event that would normally occur
    // when navigation is stopped.
    string eventName = string.Format(AddNavigationItemsForm.CANCEL_NAVIGATION_EVENT_NAME, Guid.NewGuid());
    try
    {
      Diagnostic.TraceVerbose(logPrefix + ": Attempting to create Mutex " + eventName);
      this.mNavCancelMutex = new Mutex(true, eventName);
      mControl.NavTarget.StartNavCancel(eventName);
    }
    catch (System.Exception ex)
    {
      // On failure the mutex is released, the handlers are detached and the singleton is cleared
      // before the exception is rethrown.
      Diagnostic.TraceVerbose(logPrefix + $": Exception thrown trying to start navigation cancellation {ex}");
      if (this.mNavCancelMutex != null)
      {
        this.mNavCancelMutex.ReleaseMutex();
        this.mNavCancelMutex = null;
      }
      if (mControl != null)
      {
        // unregister
        mControl.Destroyed -= new EventHandler<ControlDestroyedEventArgs>(OnControlDestroyedOrDisposed);
        mControl.Disposed -= new EventHandler(OnControlDestroyedOrDisposed);

        if (mControl.NavTarget != null) 
        {
            mControl.NavTarget.Navigating -= new SiebelNavControl.SiebelNavEventHandler(OnNavigating);
        }
      }
      mSingleton = null;

      //throw it back to the dev so the BP can be aware of any failures
      throw;
    }
  }

  #endregion

  #region Class Data

  /// <summary>
  /// Set by InitializeForm and cleared in OnClosed and on failed setup. While it is non-null,
  /// InitializeForm opens no new window.
  /// </summary>
  private static AddNavigationItemsForm mSingleton;

  /// <summary>
  /// Maps each item's Data to its tree node so that repeated navigations can be detected.
  /// </summary>
  private Dictionary<string, TreeNode> mNavItemHash;
  private SiebelNavControl mControl;

  /// <summary>
  /// Non-null only while navigation cancelling is active. It is released and set to null on every
  /// path that stops cancelling.
  /// </summary>
  private Mutex mNavCancelMutex;

  private INamingService mNamingService;
  private IComponentChangeService mComponentChangeService;
  private IDesignerHost mDesignerHost;

  /// <summary>
  /// {0} is replaced with a new Guid in StartNavCancel.
  /// </summary>
  const string CANCEL_NAVIGATION_EVENT_NAME = "GLOBAL/CANCEL_NAVIGATION_{0}";

  #endregion
}
