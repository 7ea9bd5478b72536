/*
 * Opens the component usages window for a search id after choosing a search mode. The mode is
 * ServiceOrStatic when that flag is set. Otherwise it is Asset when the asset manager returns an
 * asset path for the id, and Component when it does not. For an asset search, the asset's name
 * becomes the window header, and for the other modes the header is left unset.
 */
using System;
using RaltaRix.Design;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.Component.Usages.Models;
using Torrovio.Component.Usages.UI.Windows;

namespace Torrovio.Component.Usages.Services
{
  [ServiceAttribute(typeof(IComponentUsagesController), ServiceType.Local, SupportedContainers.Studio)]
  public class ComponentUsagesController : IComponentUsagesController
  {
    private readonly IDialogService mDialogService;
    private readonly IAssetManager mAssetManager;

    public ComponentUsagesController(IDialogService dialogService, IAssetManager assetManager)
    {
      mDialogService = dialogService;
      mAssetManager = assetManager;
    }

    public void FindUsages(ComponentIdentity activeSearchId, bool isServiceOrStatic)
    {
      if (ComponentIdentity.IsNullOrEmpty(activeSearchId))
      {
        throw new ArgumentNullException(nameof(activeSearchId));
      }

      var findUsagesOptions = new FindUsagesOptions
      {
        ActiveSearchId = activeSearchId
      };

      if (isServiceOrStatic)
      {
        findUsagesOptions.FindUsagesMode = FindUsagesMode.ServiceOrStatic;
      }
      else
      {
        var assetPath = mAssetManager.GetAssetPath(activeSearchId);

        // A null, empty or whitespace asset path means the id is treated as a plain component.
        if (string.IsNullOrWhiteSpace(assetPath))
        {
          findUsagesOptions.FindUsagesMode = FindUsagesMode.Component;
        }
        else
        {
          findUsagesOptions.FindUsagesMode = FindUsagesMode.Asset;
          var assetInformation = mAssetManager.GetAssetInfo(assetPath);
          findUsagesOptions.Header = assetInformation.Name;
        }
      }

      // The dialog service shows the window with the options built above.
      mDialogService.ShowWindow<ComponentUsagesWindow>(findUsagesOptions);
    }
  }
}
