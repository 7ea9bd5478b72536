using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;

using Torrovio.Shared;
using System;

namespace Torrovio.Studio.ViewModels { 
   /// <summary>
   /// View model of Options view.
   ///  </summary>
   public class OptionsViewModel : InputValidationProviderBindableBase, IDialogResultProvider<bool>, IDialogInitializer { 
       /// <summary>
       /// Options event service.
       /// </summary>
       private readonly IOptionsEvents mOptionsEvents;

       /// <summary>
       /// Options manager service.
       /// </summary>
       private readonly IOptionsManager mOptionsManager;

       /// <summary>Processing indicator service.</summary>
       private readonly IProcessingIndicator mProcessingIndicator;

       /// <summary>Indicates if the window should be closed.</summary>
       private bool mCloseWindow;

       /// <summary>The selected item.</summary>
       private OptionsItemModel mSelectedOption;

       /// <summary>The options list.</summary>
       private IEnumerable<OptionsItemModel> mOptions;

       #region Constructors
       
       /// <summary>
       /// Parameterless constructor leaves every service and command null.
       /// </summary>
       [ExcludeFromCodeCoverage]
       public OptionsViewModel() {}

       /// <summary>Initializes a new instance of the <see cref="OptionsViewModel" /> class.</summary>
       /// <param name="serviceProvider">The service provider.</param>
       /// <param name="commandFactory">The command factory.</param>
       /// <param name="optionsEvents">The events service.</param>
       /// <param name="optionsManager">The options manager service.</param>
       /// <param name="processingIndicator">The processing indicator service.</param>
       public OptionsViewModel(IDIProvider serviceProvider, ICommandFactory commandFactory, IOptionsEvents optionsEvents, IOptionsManager optionsManager, IProcessingIndicator processingIndicator) : base(serviceProvider) {
           mOptionsEvents = optionsEvents;
           mOptionsManager = optionsManager;
           mProcessingIndicator = processingIndicator;

           DoneCommand = commandFactory.CreateCommand(DoneExecute);
           CancelCommand = commandFactory.CreateCommand(CancelExecute);
       }
       #endregion Constructors
       #region IDialogResultProvider Implementation
       
       /// <summary>Gets or sets the value that is returned from the dialog form.</summary>
       /// <value>The value that is returned from the dialog form.</value>
       public bool Result { get; set; }
       #endregion IDialogResultProvider Implementation

       #region IDialogInitializer Implementation
       
       /// <summary>Initializes the dialog control.</summary>
       /// <param name="arguments">The arguments passed from the dialog service code.</param>
       public void InitializeDialog(object arguments = null) {
           // The indicator is cleared in finally, so it never stays on screen if loading the
           // options throws.
           mProcessingIndicator.Show("Loading options...");
           try {
               // Options are shown by OptionsAttribute.Order, highest first. Every option type
               // must carry that attribute, or reading Order throws.
               Options = new List<OptionsItemModel>(mOptionsManager.GetAllOptions().Select(o => new OptionsItemModel(o.Key, o.Value))).OrderByDescending(t => t.Type.GetCustomAttribute<OptionsAttribute>(false).Order);
           }
           finally {
               mProcessingIndicator.Clear();
           }
       }
       #endregion IDialogInitializer Implementation

       #region Commands

       /// <summary>Gets the done command.</summary>
       /// <value>The done command.</value>
       public ICommand DoneCommand { get; }

       /// <summary>Gets the cancel command.</summary>
       /// <value>The cancel command.</value>
       public ICommand CancelCommand { get; }

       #endregion Commands

       #region Properties

       /// <summary>Gets or sets a value indicating whether [close window].</summary>
       /// <value><c>true</c> if [close window]; otherwise, <c>false</c>.</value>
       public bool CloseWindow { 
           get => mCloseWindow; 
           set { 
               mCloseWindow = value; 
               RaisePropertyChanged(nameof(CloseWindow)); 
           } 
       }

       /// <summary>Gets or sets the options.</summary>
       /// <value>The options list.</value>
       public IEnumerable<OptionsItemModel> Options { 
           get => mOptions; 
           set { 
               mOptions = value; 
               RaisePropertyChanged(nameof(Options)); 
           } 
       }

       /// <summary>Gets or sets the selected option.</summary>
       /// <value>The selected option.</value>
       public OptionsItemModel SelectedOption {
           get => mSelectedOption;
           set {
               mSelectedOption = value;
               RaisePropertyChanged(nameof(SelectedOption));
               // The setter dereferences the new value, so assigning null throws. Errors from the
               // previous page are cleared first.
               ClearErrors();
               if (mSelectedOption.Content == null) {
                   // Content controls are created lazily on first selection and kept on the item
                   // for later visits.
                   mSelectedOption.Content = mOptionsManager.GetContentControl(mSelectedOption.Type);
               }
               // Only the selected option stays visible; all others are hidden.
               Options.ForEach(o => o.IsVisible = false);
               mSelectedOption.IsVisible = true;
           }
       }
       #endregion Properties

       #region Methods

       /// <summary>Executes the done command.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal void DoneExecute(object parameter) {
           // Only the currently selected option's content is validated; on failure the dialog
           // stays open. SelectedOption must have been set before this runs.
           if(!mOptionsManager.ValidateOption(SelectedOption.Content)) {
               return;
           }
           CloseWindow = true;
           // Listeners are notified only after a successful Done, never on Cancel.
           mOptionsEvents.NotifyChanged();
       }

       /// <summary>Executes the cancel command.</summary>
       /// <param name="parameter">The parameter.</param>
       protected internal void CancelExecute(object parameter) {
           CloseWindow = true;
       }
       #endregion Methods
   }
}
