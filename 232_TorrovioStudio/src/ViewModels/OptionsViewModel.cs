/*
 * Loads every option returned by the options manager into item models when the dialog is
 * initialized, ordered by the Order value of each type's OptionsAttribute, highest first.
 * Selecting an option builds its content control on first use, hides every other option and clears
 * validation errors. Done validates only the selected option's content before setting CloseWindow
 * and notifying listeners, while Cancel only sets CloseWindow.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Torrovio.Studio.ViewModels
{
  public class OptionsViewModel : InputValidationProviderBindableBase, IDialogResultProvider<bool>, IDialogInitializer
  {
    private readonly IOptionsEvents mOptionsEvents;
    private readonly IOptionsManager mOptionsManager;
    private readonly IProcessingIndicator mProcessingIndicator;
    private bool mCloseWindow;
    private OptionsItemModel mSelectedOption;
    private IEnumerable<OptionsItemModel> mOptions;

    [ExcludeFromCodeCoverage]
    public OptionsViewModel()
    {
    }

    public OptionsViewModel(
      IDIProvider serviceProvider,
      ICommandFactory commandFactory,
      IOptionsEvents optionsEvents,
      IOptionsManager optionsManager,
      IProcessingIndicator processingIndicator)
      : base(serviceProvider)
    {
      mOptionsEvents = optionsEvents;
      mOptionsManager = optionsManager;
      mProcessingIndicator = processingIndicator;
      DoneCommand = commandFactory.CreateCommand(new Action<object>(DoneExecute));
      CancelCommand = commandFactory.CreateCommand(new Action<object>(CancelExecute));
    }

    public bool Result { get; set; }

    public void InitializeDialog(object arguments = null)
    {
      // The finally block clears the indicator even when loading the options or reading an
      // attribute throws.
      mProcessingIndicator.Show("Loading options...");
      try
      {
        // ToList runs before the ordering, so each OptionsItemModel is created once. The ordered
        // sequence is sorted again on every enumeration but always yields those same instances, so
        // the Content and IsVisible values set through SelectedOption are kept. For example, types
        // with Order 3, 1 and 2 appear as 3, 2, 1.
        Options = mOptionsManager.GetAllOptions().Select(o => new OptionsItemModel(o.Key, o.Value))
            .ToList().OrderByDescending(t => t.Type.GetCustomAttribute<OptionsAttribute>(false).Order);
      }
      finally
      {
        mProcessingIndicator.Clear();
      }
    }

    public ICommand DoneCommand { get; }

    public ICommand CancelCommand { get; }

    public bool CloseWindow
    {
      get
      {
        return mCloseWindow;
      }
      set
      {
        mCloseWindow = value;
        RaisePropertyChanged(nameof (CloseWindow));
      }
    }

    public IEnumerable<OptionsItemModel> Options
    {
      get
      {
        return mOptions;
      }
      set
      {
        mOptions = value;
        RaisePropertyChanged(nameof (Options));
      }
    }

    public OptionsItemModel SelectedOption
    {
      get
      {
        return mSelectedOption;
      }
      set
      {
        mSelectedOption = value;
        RaisePropertyChanged(nameof (SelectedOption));
        ClearErrors();
        // The content control is built only the first time an option is selected and is then kept
        // on the item, so selecting it again reuses it.
        if (mSelectedOption.Content == null)
          mSelectedOption.Content = mOptionsManager.GetContentControl(mSelectedOption.Type);
        Options.ForEach(o => o.IsVisible = false);
        mSelectedOption.IsVisible = true;
      }
    }

    protected internal void DoneExecute(object parameter)
    {
      // An invalid selection leaves the dialog open and raises no change notification.
      if (!mOptionsManager.ValidateOption(SelectedOption.Content))
        return;
      CloseWindow = true;
      mOptionsEvents.NotifyChanged();
    }

    protected internal void CancelExecute(object parameter)
    {
      CloseWindow = true;
    }
  }
}
