/*
 * Groups virtual control containers into one VirtualXrayApplication per IWindowsProcess and
 * reports when those applications appear and go away. AddContainerListService must be called
 * first: it subscribes to the service's create and destroy events, which add containers to an
 * application and remove them again. An application is stored when its first container arrives,
 * but ApplicationCreated is raised only once that application raises its own initialized event.
 * When the last tracked application closes, the provider unsubscribes, and AddContainerListService
 * has to be called again to resume tracking.
 */
using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Virtual.Design
{
  /// <summary>
  /// The VirtualXrayApplicationProvider tracks changes to the set of running VirtualXrayApplication applications.
  /// </summary>
  public class VirtualXrayApplicationProvider : IXrayApplicationProvider
  {
    /// <summary>
    /// A dictionary of VirtualXrayApplications which could or could not be actually running (!IsAlive).
    /// </summary>
    readonly Dictionary<IWindowsProcess, VirtualXrayApplication> mXrayApplications = new Dictionary<IWindowsProcess, VirtualXrayApplication>();

    bool mSubscribed = false;
  	IRunningTargetListService<VirtualControlContainer> mContainerListService;

    #region IXrayApplicationProvider Members
    public ICollection<IXrayApplication> GetXrayApplications(bool includeChildApps)
    {
      // Copies the values into an array, so later changes to the dictionary do not affect a caller
      // that is enumerating the result.
      return new List<IXrayApplication>(mXrayApplications.Values).ToArray();
    }

    public event GeneralTargetEventHandler ApplicationCreated;
    public event GeneralTargetEventHandler ApplicationDestroyed;
    #endregion

    public void AddContainerListService(IRunningTargetListService<VirtualControlContainer> containerListService)
    {
      // While subscribed, further calls are ignored entirely, and the new service is not stored.
      if(! mSubscribed)
      {
        mContainerListService = containerListService;
        mContainerListService.TargetCreated += OnContainerListServiceTargetCreated;
        mContainerListService.TargetDestroyed += OnContainerListServiceTargetDestroyed;
        mSubscribed = true;
      }
    } 

    /// <summary>
    /// Handle the initialized event for the application we created.
    /// </summary>
    /// <param name="sender">The VirtualXrayApplication that was just initialized.</param>
    /// <param name="args">Empty event args.</param>
    void OnApplicationInitialized(object sender, System.EventArgs args)
    {
      VirtualXrayApplication application = sender as VirtualXrayApplication;
      if (application != null)
      {
        // Detaching here means ApplicationCreated is raised at most once per application.
        application.ApplicationInitialized -= OnApplicationInitialized;

        if (ApplicationCreated != null)
          ApplicationCreated(this, new GeneralTargetEventArgs(application));
      }
    }

    /// <summary>
    /// Handle closed event for the application we are tracking.
    /// </summary>
    /// <param name="process">The Process object that's for the thing that closed.</param>
    /// <param name="args">Args that carry some info about the closure.</param>
    void OnApplicationClosed(object process, System.EventArgs args)
    {
      IWindowsProcess iProcess = process as IWindowsProcess;
      // The closed event's sender is the process, not the application, so the process is the
      // dictionary key. Casting to object makes this a plain reference null test.
      if((object)iProcess != null)
      {
        if (mXrayApplications.ContainsKey(iProcess))
        {
          VirtualXrayApplication app = mXrayApplications[iProcess];
          app.ApplicationClosed -= OnApplicationClosed;
          mXrayApplications.Remove(iProcess);

          if (ApplicationDestroyed != null)
          {
            ApplicationDestroyed(this, new GeneralTargetEventArgs(app));
          }
        }

        // This check also runs when the process was not tracked. The service field is always set
        // here, because these handlers are only attached after AddContainerListService stores it.
        if (mXrayApplications.Count == 0)
        {
			this.mContainerListService.TargetCreated -= OnContainerListServiceTargetCreated;
			this.mContainerListService.TargetDestroyed -= OnContainerListServiceTargetDestroyed;
			this.mSubscribed = false;
        }
      }
    }

    void OnContainerListServiceTargetCreated(object sender, TargetEventArgs args)
    {
      var container = args.Target as VirtualControlContainer;

      if (container != null && container.Process != null)
      {
        if (!mXrayApplications.ContainsKey(container.Process))
        {
          var app = new VirtualXrayApplication(container.Process);
          app.ApplicationInitialized += OnApplicationInitialized;
          app.ApplicationClosed += OnApplicationClosed;
          mXrayApplications.Add(container.Process, app);
        }

        // Runs for both new and existing applications, so every container is handed to the
        // application for its process.
        mXrayApplications[container.Process].ContainerCreated(container); 
      }
    }

    void OnContainerListServiceTargetDestroyed(object sender, TargetEventArgs args)
    {
      var container = args.Target as VirtualControlContainer;

      // Destroy events for untracked processes are ignored. The application stays in the
      // dictionary until its own closed event arrives.
      if (container != null && container.Process != null && mXrayApplications.ContainsKey(container.Process))
      {
        VirtualXrayApplication app = (VirtualXrayApplication)mXrayApplications[container.Process];
        app.ContainerDestroyed(container);
      }
    }

  }
}
