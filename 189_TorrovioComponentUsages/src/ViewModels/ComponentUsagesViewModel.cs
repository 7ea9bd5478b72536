using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Component.Usages.Models;
using Torrovio.Component.Usages.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;

namespace Torrovio.Component.Usages.ViewModels
{
  /// <summary>
  /// The view model of ComponentUsagesWindow: opened with the <see cref="FindUsagesOptions"/> of the component, asset or
  /// service searched for (ComponentUsagesController.FindUsages), it lists where the project's automations use it
  /// (<see cref="IComponentNavigationService"/>) and replaces those usages by the component set as replacement
  /// (<see cref="IReplaceIdManager"/>), marking each usage's outcome.
  /// </summary>
  public class ComponentUsagesViewModel : BindableBase, IDialogInitializer
  {
    private readonly IComponentNavigationService mComponentNavigationService;
    private readonly IReplaceService mReplaceService;
    private readonly IReplaceIdManager mReplaceIdManager;
    private FindUsagesOptions mOptions;
    private bool mCloseWindow;

    public ComponentUsagesViewModel(ICommandFactory commandFactory, IComponentNavigationService componentNavigationService,
      IReplaceService replaceService, IReplaceIdManager replaceIdManager)
    {
      mComponentNavigationService = componentNavigationService;
      mReplaceService = replaceService;
      mReplaceIdManager = replaceIdManager;
      ReplaceCommand = commandFactory.CreateCommand(ReplaceExecute, p => Usages?.Count > 0 && !ComponentIdentity.IsNullOrEmpty(mReplaceIdManager.ReplaceId));
      CloseCommand = commandFactory.CreateCommand(p => CloseWindow = true);
    }

    public string Header { get; private set; }

    public List<ComponentUsage> Usages { get; private set; }

    public ICommand ReplaceCommand { get; }

    public ICommand CloseCommand { get; }

    public bool CloseWindow
    {
      get => mCloseWindow;
      set
      {
        mCloseWindow = value;
        RaisePropertyChanged(nameof(CloseWindow));
      }
    }

    public void InitializeDialog(object arguments = null)
    {
      mOptions = arguments as FindUsagesOptions ?? throw new ArgumentException($"Expected argument of {typeof(FindUsagesOptions)} type.", nameof(arguments));
      Header = mOptions.Header ?? mOptions.ActiveSearchId?.ToString();
      Usages = mComponentNavigationService.GetUsages(mOptions.ActiveSearchId, mOptions.FindUsagesMode == FindUsagesMode.Asset,
        mOptions.FindUsagesMode == FindUsagesMode.ServiceOrStatic).ToList();
      RaisePropertyChanged(string.Empty);
    }

    protected internal void ReplaceExecute(object parameter)
    {
      var replaceId = mReplaceIdManager.ReplaceId;
      if (!mReplaceService.CanReplace(Usages, mOptions.ActiveSearchId, replaceId))
      {
        Usages.ForEach(u => u.ReplaceStatus = ReplaceStatus.Fail);
        return;
      }

      var results = mReplaceService.ReplaceUsages(Usages, mOptions.ActiveSearchId, replaceId).ToList();
      foreach (var usage in Usages)
      {
        var result = results.FirstOrDefault(r => r.ConnectableHostId == usage.ConnectableHostId);
        usage.ReplaceStatus = result == null ? ReplaceStatus.None : result.IsSuccessful ? ReplaceStatus.Success : ReplaceStatus.Fail;
      }
    }
  }
}
