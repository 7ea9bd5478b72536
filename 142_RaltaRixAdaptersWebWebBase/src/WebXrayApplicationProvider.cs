/*
 * Exposes the web documents found by the HTML matching service as Xray applications and forwards
 * the virtual browser's target creation and destruction as application events. The constructor
 * subscribes to VirtualBrowserCreated, and TargetCreated and TargetDestroyed are hooked only after
 * that event fires, so targets raised earlier produce no application events. Each forwarded event
 * carries new GeneralTargetEventArgs built from the original target.
 */
using RaltaRix.Adapters.Web.WebBase.Targets;
using Torrovio.Xray;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.WebBase
{
  internal class WebXrayApplicationProvider : IXrayApplicationProvider
  {
    private IUniversalHtmlMatchingService mMatchingService;

    private GeneralTargetEventHandler mApplicationCreated;
    private GeneralTargetEventHandler mApplicationDestroyed;

    public WebXrayApplicationProvider(IUniversalHtmlMatchingService matchingService)
    {
      mMatchingService = matchingService;
      mMatchingService.VirtualBrowserCreated += MatchingService_VirtualBrowserCreated;
    }

    /// <summary>
    /// Returns a snapshot array, so later document changes in the matching service do not show in
    /// it; includeChildApps selects AllDocuments instead of TopLevelDocuments.
    /// </summary>
    public System.Collections.Generic.ICollection<IXrayApplication> GetXrayApplications(bool includeChildApps)
    {
      IList<VirtualHtmlDocumentTarget> applications;

      if (includeChildApps)
      {
        applications = mMatchingService.AllDocuments;
      }
      else
      {
        applications = mMatchingService.TopLevelDocuments;
      }

      List<IXrayApplication> items = new(applications);
      return items.ToArray();
    }

    /// <summary>
    /// Handlers are kept in private delegates; when none are attached, the ?.Invoke calls raise
    /// nothing.
    /// </summary>
    public event GeneralTargetEventHandler ApplicationCreated
    {
      add { mApplicationCreated += value; }
      remove { mApplicationCreated -= value; }
    }

    public event GeneralTargetEventHandler ApplicationDestroyed
    {
      add { mApplicationDestroyed += value; }
      remove { mApplicationDestroyed -= value; }
    }

    private void ConvertApplicationCreatedArgs(object sender, GeneralVirtualTargetEventArgs args)
    {
      GeneralTargetEventArgs convertedArgs = new(args.Target);

      VirtualBrowser_ApplicationCreated(sender, convertedArgs);
    }

    private void ConvertApplicationDestroyedArgs(object sender, GeneralVirtualTargetEventArgs args)
    {
      GeneralTargetEventArgs convertedArgs = new(args.Target);

      VirtualBrowser_ApplicationDestroyed(sender, convertedArgs);
    }

    private void VirtualBrowser_ApplicationCreated(object sender, GeneralTargetEventArgs args)
    {
      mApplicationCreated?.Invoke(sender, new GeneralTargetEventArgs(args.Target));
    }

    private void VirtualBrowser_ApplicationDestroyed(object sender, GeneralTargetEventArgs args)
    {
      mApplicationDestroyed?.Invoke(sender, new GeneralTargetEventArgs(args.Target));
    }

    /// <summary>
    /// Hooks whichever browser is current when the event fires, and relies on VirtualBrowser
    /// already being set at that point.
    /// </summary>
    private void MatchingService_VirtualBrowserCreated()
    {
      this.mMatchingService.VirtualBrowser.TargetCreated += ConvertApplicationCreatedArgs;
      this.mMatchingService.VirtualBrowser.TargetDestroyed += ConvertApplicationDestroyedArgs;
    }
  }
}
