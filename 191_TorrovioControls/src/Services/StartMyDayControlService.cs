/*
 * Exposes the StartMyDay service to the runtime: every public method passes its arguments straight
 * to the IStartMyDayService given at construction and returns that service's result unchanged.
 * Initialize stores the inner service and, only in an IEUserDesktop container, reads the Enable
 * and QueueActivity flags from project settings and subscribes to the inner service's six events.
 * Each handler re-raises the matching event of this class with this class as sender. Dispose
 * removes the same subscriptions and drops the inner service, after which the forwarding methods
 * can no longer be used.
 */
using RaltaRix;
using RaltaRix.ApplicationFramework.StartMyDay;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Controls.Services;

/// <summary>
/// Control service for StartMyDay support in the runtime
/// </summary>
[AllowedExecution(AllowedExecutionType.Runtime)]
[AutomationDisplayName("StartMyDay")]
[Service(typeof(IStartMyDayControlService), ServiceType.CrossThreaded, supportedContainers: SupportedContainers.Both)]
[ToolboxBitmap(typeof(IStartMyDayControlService), "StartMyDay.ico")]
public class StartMyDayControlService : IStartMyDayControlService, IDisposable
{
    #region Constructors

    /// <summary>
    /// Creates a new StartMyDayControlService instance.
    /// </summary>
    /// <param name="containerTypeService">A reference to the ContainerTypeService.</param>
    /// <param name="projectSettingsService">A reference to the ProjectSettingsService.</param>
    /// <param name="startMyDayService">The StartMyDayService every call is passed on to.</param>
    public StartMyDayControlService(IContainerTypeService containerTypeService, IProjectSettingsService projectSettingsService, IStartMyDayService startMyDayService)
    {
        // Both fields must be set before Initialize runs, because Initialize reads the container
        // type and the project settings through them; the two services are not null-checked.
        mContainerTypeService = containerTypeService;
        mProjectSettingsService = projectSettingsService;
        // Initialize is where the inner service is stored, and it throws ArgumentNullException for
        // a null startMyDayService, so construction fails rather than leaving an instance with
        // nothing to forward to.
        Initialize(startMyDayService);
    }


    #endregion Constructors

    #region IStartMyDayControlService methods

    /// <summary>
    /// Raised when an application has been started (see StartApplication),
    /// but before it's active.
    /// </summary>
    public event EventHandler<StartMyDayApplicationEventArgs> OnStartAdapter;

    /// <summary>
    /// Raised after the StartMyDay mode has been completed and
    /// the runtime is back in the appropriate mode.
    /// </summary>
    public event EventHandler StartMyDayCompleted;

    /// <summary>
    /// Raised before the desktop is being organized via either OrganizeDesktop.
    /// If the operation is canceled, no organize events are raised.
    /// </summary>
    public event CancelEventHandler Organizing;

    /// <summary>
    /// Raised after the desktop has been organized.
    /// </summary>
    public event EventHandler Organized;

    /// <summary>
    /// Raised before each application is being organized with a desktop organize event.
    /// </summary>
    public event EventHandler<StartMyDayPositionSizeCancelEventArgs> ApplicationOrganizing;

    /// <summary>
    /// Raised after each application has been organized with a desktop organize event.
    /// </summary>
    public event EventHandler<StartMyDayPositionSizeEventArgs> ApplicationOrganized;

    /// <summary>
    /// Gets or sets enabled flag.
    /// </summary>
    public Boolean Enable { get; set; }

    /// <summary>
    /// Gets or sets queue flag.
    /// </summary>
    public Boolean QueueActivity { get; set; }

    /// <summary>
    /// Allows the user to put the runtime into StartMyDayMode.
    /// </summary>
    public void StartMyDay()
    {
        // Nothing is checked or changed here, so behaviour and exceptions come from the inner
        // service; the same holds for the other forwarding methods below.
        mStartMyDayService.StartMyDay();
    }

    /// <summary>
    /// Renders the StartMyDayDialog and returns
    /// </summary>
    /// <param name="clickedOk">True if the user clicked OK, false otherwise.</param>
    public void ShowDialog(out Boolean clickedOk)
    {
        // clickedOk is assigned by the inner call and handed back as-is.
        mStartMyDayService.ShowDialog(out clickedOk);
    }

    /// <summary>
    /// Renders the StartDialog and returns the StartMyDayApplication values
    /// the user entered into the dialog.
    /// </summary>
    /// <param name="clickedOk">True if the user clicked OK, false otherwise.</param>
    /// <returns>The applications entered into the dialog.</returns>
    public IEnumerable<StartMyDayApplication> ShowStartDialog(out bool clickedOk)
    {
        // The sequence is returned as the inner service produced it, without being enumerated
        // here.
        return mStartMyDayService.ShowStartDialog(out clickedOk);
    }

    /// <summary>
    /// Starts an application based on its friendly name.
    /// </summary>
    /// <param name="friendlyName">The application name.</param>
    /// <returns>True if an application is started, false otherwise.</returns>
    public Boolean StartApplication(String friendlyName)
    {
        return mStartMyDayService.StartApplication(friendlyName);
    }

    /// <summary>
    /// Starts a collection of applications based on their friendly name.
    /// </summary>
    /// <param name="friendlyNames">the application names.</param>
    /// <returns>True if an application is started, false otherwise.</returns>
    public Boolean StartApplications(params String[] friendlyNames)
    {
        // params lets callers pass names one by one; the resulting array goes to the inner
        // StartApplications method.
        return mStartMyDayService.StartApplications(friendlyNames);
    }

    /// <summary>
    /// Starts a collection of applications based on their friendly name.
    /// </summary>
    /// <param name="friendlyNames">the application names.</param>
    /// <returns>True if an application is started, false otherwise.</returns>
    public Boolean StartApplicationsList(String[] friendlyNames)
    {
        // Takes an explicit array instead of params and forwards it to the separate inner
        // StartApplicationsList method.
        return mStartMyDayService.StartApplicationsList(friendlyNames);
    }

    /// <summary>
    /// Returns the collection of application setup to start with the StartMyDay event..
    /// </summary>
    /// <returns>the applications.</returns>
    public IEnumerable<StartMyDayApplication> GetStartupApplications()
    {
        return mStartMyDayService.GetStartupApplications();
    }

    /// <summary>
    /// Adds an application that is a .net executable to be referenced later.
    /// </summary>
    /// <param name="friendlyName">The application name.</param>
    /// <param name="path">The path of the application.</param>
    /// <returns>True if an application is added, false otherwise.</returns>
    public Boolean AddExeApplication(String friendlyName, String path)
    {
        // Neither the name nor the path is checked here; whether a duplicate name or a missing
        // file is accepted is up to the inner service.
        return mStartMyDayService.AddExeApplication(friendlyName, path);
    }

    /// <summary>
    /// Adds an application that is a web URL to be referenced later.
    /// </summary>
    /// <param name="friendlyName">The application name.</param>
    /// <param name="url">The URL of the application.</param>
    /// <returns>True if an application is added, false otherwise.</returns>
    public Boolean AddWebApplication(String friendlyName, String url)
    {
        // The URL is passed on without any format check; HasUrl in RegexService is not used here.
        return mStartMyDayService.AddWebApplication(friendlyName, url);
    }


    /// <summary>
    /// Sets an application order number which effects the order in which it
    /// is started and organized.
    /// </summary>
    /// <param name="friendlyNameOrPath">The application to set the order of.</param>
    /// <param name="index">The order number.</param>
    /// <returns>True if order is set, false otherwise.</returns>
    public Boolean SetApplicationOrder(String friendlyNameOrPath, Int32 index)
    {
        // index is forwarded without a range check.
        return mStartMyDayService.SetApplicationOrder(friendlyNameOrPath, index);
    }

    /// <summary>
    /// Sets the position (where it lives on the screen) and size of an application which is referenced
    /// by its friendly name.
    /// </summary>
    /// <param name="friendlyName">The application.</param>
    /// <param name="left">The top left point on the X axis.</param>
    /// <param name="top">The top left point on the Y axis.</param>
    /// <param name="width">The width of the app in pixels.</param>
    /// <param name="height">The height of the app in pixels.</param>
    /// <returns>True if set, false otherwise.</returns>
    public Boolean SetApplicationPositionAndSize(String friendlyName, Int32 left, Int32 top, Int32 width, Int32 height)
    {
        // left, top, width and height are forwarded as given, with no check against screen bounds.
        return mStartMyDayService.SetApplicationPositionAndSize(friendlyName, left, top, width, height);
    }

    /// <summary>
    /// Gets the position (where it lives on the screen) and size of an application which is referenced
    /// by its friendly name.
    /// </summary>
    /// <param name="friendlyName">The application.</param>
    /// <param name="left">The top left point on the X axis.</param>
    /// <param name="top">The top left point on the Y axis.</param>
    /// <param name="width">The width of the app in pixels.</param>
    /// <param name="height">The height of the app in pixels.</param>
    /// <returns>True if get, false otherwise.</returns>
    public Boolean GetApplicationPositionAndSize(String friendlyName, out Int32 left, out Int32 top, out Int32 width,
                                                 out Int32 height)
    {
        // The out values are set by the inner call; this method adds nothing around them.
        return mStartMyDayService.GetApplicationPositionAndSize(friendlyName, out left, out top, out width, out height);
    }

    /// <summary>
    /// Reorganizes all setup applications for start my day.
    /// </summary>
    /// <returns>True if organized, false otherwise.</returns>
    public Boolean OrganizeDesktop()
    {
        // The organize events raised during this call reach this class's subscribers only when the
        // handlers were hooked in Initialize, that is in an IEUserDesktop container.
        return mStartMyDayService.OrganizeDesktop();
    }

    /// <summary>
    /// Reorganizes an individual application for start my day.
    /// </summary>
    /// <param name="friendlyName">The application.</param>
    /// <returns>True if organized, false otherwise.</returns>
    public Boolean OrganizeApplication(String friendlyName)
    {
        return mStartMyDayService.OrganizeApplication(friendlyName);
    }

    #endregion IStartMyDayControlService methods


    #region InitializableService members

    /// <summary>
    /// Initializes the service and hooks events.
    /// </summary>
    /// <param name="startMyDayService">The StartMyDayService.</param>
    public void Initialize(IStartMyDayService startMyDayService)
    {
        // Initialize
        mStartMyDayService = startMyDayService ?? throw new ArgumentNullException("startMyDayService");

        // In UD mode?
        if (mContainerTypeService.GetContainerType() == ContainerType.IEUserDesktop)
        {
            // Get Torrovio settings
            Enable = mProjectSettingsService.HasSetting(START_MY_DAY)
                     && mProjectSettingsService.GetSettingValue<Boolean>(START_MY_DAY);
            // HasSetting is checked first and && short-circuits, so a missing setting leaves the
            // flag false without reading its value; outside IEUserDesktop both flags keep their
            // default of false.
            QueueActivity = mProjectSettingsService.HasSetting(START_MY_DAY_QUEUE)
                            && mProjectSettingsService.GetSettingValue<Boolean>(START_MY_DAY_QUEUE);

            // Hook events
            mStartMyDayService.StartMyDayCompleted += mStartMyDayService_StartMyDayCompleted;
            // Subscriptions exist only for this container type, so elsewhere the inner service
            // never raises this class's events; Dispose repeats the same check before
            // unsubscribing.
            mStartMyDayService.OnStartAdapter += mStartMyDayService_OnStartAdapter;
            mStartMyDayService.Organizing += mStartMyDayService_Organizing;
            mStartMyDayService.Organized += mStartMyDayService_Organized;
            mStartMyDayService.ApplicationOrganizing += mStartMyDayService_ApplicationOrganizing;
            mStartMyDayService.ApplicationOrganized += mStartMyDayService_ApplicationOrganized;
        }
    }


    #endregion InitializableService members

    #region Events


    /// <summary>
    /// Raised after the StartMyDay mode has been completed and
    /// the runtime is back in the appropriate mode.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_StartMyDayCompleted(Object sender, EventArgs e)
    {
        // Re-raised with this as sender and the original arguments, so subscribers do not see the
        // inner service; with no subscribers the null-conditional call does nothing.
        StartMyDayCompleted?.Invoke(this, e);
    }

    /// <summary>
    /// Raised after an adapter has targeted an application.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_OnStartAdapter(Object sender, StartMyDayApplicationEventArgs e)
    {
        // The same arguments object is passed on, so subscribers read the application data the
        // inner service supplied.
        OnStartAdapter?.Invoke(this, e);
    }

    /// <summary>
    /// Raised after an application has ben organized with a desktop organize event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_ApplicationOrganized(Object sender, StartMyDayPositionSizeEventArgs e)
    {
        ApplicationOrganized?.Invoke(this, e);
    }

    /// <summary>
    /// Raised before an application has ben organized with a desktop organize event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_ApplicationOrganizing(Object sender, StartMyDayPositionSizeCancelEventArgs e)
    {
        // The same cancel arguments object goes to subscribers, so a Cancel set here is visible to
        // the inner service once the event returns.
        ApplicationOrganizing?.Invoke(this, e);
    }

    /// <summary>
    /// Raised after the desktop has been organized.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_Organized(Object sender, EventArgs e)
    {
        Organized?.Invoke(this, e);
    }

    /// <summary>
    /// Raised before the desktop is being organized.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The event argument.</param>
    protected internal void mStartMyDayService_Organizing(Object sender, CancelEventArgs e)
    {
        // As with ApplicationOrganizing, a subscriber that sets Cancel writes to the
        // CancelEventArgs the inner service raised.
        Organizing?.Invoke(this, e);
    }

    #endregion Events


    #region IDisposable Members

    /// <summary>
    /// Unhooks events and releases the StartMyDayService.
    /// </summary>
    public void Dispose()
    {
        //In UD mode?
        if (mStartMyDayService == null) return;
        // The null check above makes a second Dispose do nothing; the container type is asked
        // again so unsubscribing follows the same condition used in Initialize.
        if (mContainerTypeService.GetContainerType() == ContainerType.IEUserDesktop)
        {
            // Unhook events
            mStartMyDayService.StartMyDayCompleted -= mStartMyDayService_StartMyDayCompleted;
            mStartMyDayService.OnStartAdapter -= mStartMyDayService_OnStartAdapter;
            mStartMyDayService.Organizing -= mStartMyDayService_Organizing;
            mStartMyDayService.Organized -= mStartMyDayService_Organized;
            mStartMyDayService.ApplicationOrganizing -= mStartMyDayService_ApplicationOrganizing;
            mStartMyDayService.ApplicationOrganized -= mStartMyDayService_ApplicationOrganized;
        }

        //Null
        mStartMyDayService = null;
    }

    #endregion IDisposable Members


    #region Members

    /// <summary>
    /// Set by Initialize and cleared by Dispose; every forwarding method uses it directly, so none
    /// of them may be called after Dispose.
    /// </summary>
    private IStartMyDayService mStartMyDayService;

    /// <summary>
    /// Read in Initialize and Dispose to decide whether the inner service's events are hooked.
    /// </summary>
    private readonly IContainerTypeService mContainerTypeService;

    /// <summary>
    /// Used only in Initialize to read the two flag settings.
    /// </summary>
    private readonly IProjectSettingsService mProjectSettingsService;

    /// <summary>
    /// Setting name read into Enable.
    /// </summary>
    private const String START_MY_DAY = "StartMyDay";

    /// <summary>
    /// Setting name read into QueueActivity.
    /// </summary>
    private const String START_MY_DAY_QUEUE = "StartMyDayQueue";

    #endregion Members
}
