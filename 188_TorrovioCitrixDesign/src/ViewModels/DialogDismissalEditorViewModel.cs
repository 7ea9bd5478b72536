/*
 * Edits a list of dismissal specifications for the dismissal editor dialog. InitializeDialog
 * copies incoming specifications into observable models. The Add and Delete commands edit that
 * list in place. Done converts every model back into a new DismissalSpecification inside Result
 * and marks it edited, while Cancel only closes. Both close the window by raising CloseWindow, and
 * the dialog service then reads Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Citrix.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Citrix.Design.ViewModels
{
    [Service(typeof(DialogDismissalEditorViewModel), ServiceType.Singleton, SupportedContainers.RaltaRix)]
    public class DialogDismissalEditorViewModel : BindableBase, IDisposable, IDialogResultProvider<DialogDismissalEditorResult>, IDialogInitializer
    {
        public DialogDismissalEditorResult Result { get; } = new DialogDismissalEditorResult();

        public ObservableCollection<DismissalSpecificationModel> Specifications { get; } = new ObservableCollection<DismissalSpecificationModel>();

        private bool mCloseWindow;

        [ExcludeFromCodeCoverage]
        public DialogDismissalEditorViewModel()
        {

            // The parameterless constructor fills the list with two fixed sample entries and
            // creates no commands.
            Specifications.Add(
                               new DismissalSpecificationModel()
                               {
                                   TitleText = "Title1",
                                   IgnoreCase = true,
                                   TitleCulture = CultureInfoData.InvariantCulture,
                                   Keys = "{Tab}{Enter}"
                               });

            Specifications.Add(
                               new DismissalSpecificationModel()
                               {
                                   TitleText = "Title2",
                                   IgnoreCase = false,
                                   TitleCulture = CultureInfoData.InvariantCulture,
                                   Keys = "{Tab}{Enter}"
                               });
        }

        public DialogDismissalEditorViewModel(ICommandFactory commandFactory)
        {
            // Each command simply forwards to its matching Execute method below.
            AddCommand = commandFactory.CreateCommand(AddExecute);
            DeleteCommand = commandFactory.CreateCommand(DeleteExecute);
            DoneCommand = commandFactory.CreateCommand(DoneExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public void Dispose()
        {
            Specifications.Clear();
        }

        public void InitializeDialog(object arguments = null)
        {
            // Clearing first means a reused instance never shows entries from an earlier session.
            // Arguments of any other type, including null, leave the list empty.
            Specifications.Clear();
            if (!(arguments is IEnumerable<DismissalSpecification> specifications))
            {
                return;
            }

            specifications.ForEach(s => { Specifications.Add(new DismissalSpecificationModel(s)); });
        }

        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICommand AddCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand DoneCommand { get; }

        protected internal void AddExecute(object parameter)
        {
            // A new entry starts with case-insensitive matching, the invariant culture and Simple
            // matching. Its title text and keys are left null.
            var model = new DismissalSpecificationModel()
            {
                IgnoreCase = true,
                TitleCulture = CultureInfoData.InvariantCulture,
                TitleMatchStyle = TextMatchStyle.Simple
            };

            Specifications.Add(model);
        }

        protected internal void DeleteExecute(object parameter)
        {
            // The parameter must be a DismissalSpecificationModel, otherwise the cast throws; an
            // item not in the list is ignored.
            Specifications.Remove((DismissalSpecificationModel)parameter);
        }

        protected internal void CancelExecute(object parameter)
        {
            // Result is left untouched, so the editor keeps the original value unless Edited was
            // already set.
            CloseWindow = true;
        }

        protected internal void DoneExecute(object parameter)
        {
            // Result is rebuilt from scratch in the current list order, so deleted entries vanish
            // and edits replace earlier values. For example, three models produce exactly three
            // new specifications.
            Result.Edited = true;
            Result.DismissalSpecifications.Clear();
            Specifications.ForEach(s => Result.DismissalSpecifications.Add(CreateSpecification(s)));

            CloseWindow = true;
        }

        private DismissalSpecification CreateSpecification(DismissalSpecificationModel model)
        {
            return new DismissalSpecification()
            {
                TitleText = model.TitleText,
                IgnoreCase = model.IgnoreCase,
                TitleCulture = model.TitleCulture,
                Keys = model.Keys,
                TitleMatchStyle = model.TitleMatchStyle
            };
        }
    }
}
