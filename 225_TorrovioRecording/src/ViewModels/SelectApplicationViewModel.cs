/*
 * Backs a dialog that lets the user pick one application from a set of component identities and
 * returns that identity as the dialog result. The host passes the identities to InitializeDialog,
 * which turns each into a named model and exposes the models through a collection view. Submit is
 * enabled only once a model is selected. Submit or Cancel sets Result, then raises CloseWindow so
 * the view can close.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Recording.Models;
using RaltaRix.Design;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Recording.ViewModels
{
    [Service(typeof(SelectApplicationViewModel), ServiceType.Dependent, SupportedContainers.Aurelius)]
    public class SelectApplicationViewModel : BindableBase, IDialogResultProvider<ComponentIdentity>, IDialogInitializer
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ILogger mLogger;
        private bool mCloseWindow;
        private CollectionViewSource mApplications;

        protected internal ObservableCollection<SelectApplicationModel> ApplicationModels { get; } = new ObservableCollection<SelectApplicationModel>();

        [ExcludeFromCodeCoverage]
        public SelectApplicationViewModel()
        {
            // Fills three fixed sample entries; services and commands stay null here, and
            // ApplicationModels stays empty.
            List<SelectApplicationModel> models = new List<SelectApplicationModel>
            {
                new SelectApplicationModel { ComponentIdentity = new ComponentIdentity("1"), Name = "app1" },
                new SelectApplicationModel { ComponentIdentity = new ComponentIdentity("2"), Name = "app2" },
                new SelectApplicationModel { ComponentIdentity = new ComponentIdentity("3"), Name = "app3" }
            };
            mApplications = new CollectionViewSource { Source = models };
        }

        public SelectApplicationViewModel(ICommandFactory commandFactory, IComponentInfoService componentInfoService, ILogger logger)
        {
            mComponentInfoService = componentInfoService;
            mLogger = logger;
            CancelCommand = commandFactory.CreateCommand(CancelExecute, null);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
        }

        public ComponentIdentity Result { get; set; }

        public void InitializeDialog(object arguments = null)
        {
            // A null argument or any other type fails this pattern match and throws.
            if (arguments is not IEnumerable<ComponentIdentity> appIdentities)
            {
                throw new ArgumentException($"Expected argument of {typeof(IEnumerable<ComponentIdentity>)} type.");
            }

            foreach (var appIdentity in appIdentities)
            {
                // The try sits inside the loop, so a failed name lookup drops only that identity;
                // five identities with one failure give four rows.
                try
                {
                    var appName = mComponentInfoService.GetName(appIdentity);
                    ApplicationModels.Add(new SelectApplicationModel
                    {
                        ComponentIdentity = appIdentity,
                        Name = appName
                    });
                }
                catch (Exception ex)
                {
                    mLogger.LogError<SelectApplicationViewModel>(StudioLoggerConsts.RECORDING, ex, $"Failed to create model for {appIdentity}");
                }
            }

            // The view is built only after all models are added. mApplications is replaced, not
            // changed, so the notification is what makes bindings read the new view. A second call
            // appends to the same collection.
            mApplications = new CollectionViewSource { Source = ApplicationModels };
            RaisePropertyChanged(nameof(Applications));
        }

        public ICommand CancelCommand { get; }
        public ICommand SubmitCommand { get; }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICollectionView Applications
        {
            // Null until a source has been assigned.
            get => mApplications?.View;
        }

        protected internal void CancelExecute(object parameter)
        {
            // A null Result is how a cancelled dialog is reported.
            Result = null;
            CloseWindow = true;
        }

        protected internal void SubmitExecute(object parameter)
        {
            // If several models are selected, the first in list order wins; with none selected
            // First throws, so this relies on SubmitCanExecute.
            Result = ApplicationModels.First(m => m.Selected).ComponentIdentity;
            CloseWindow = true;
        }

        protected internal bool SubmitCanExecute(object obj)
        {
            return ApplicationModels.Any(m => m.Selected);
        }
    }
}
