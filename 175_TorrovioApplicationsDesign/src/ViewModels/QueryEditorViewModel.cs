using System;
using System.Windows.Input;
using RaltaRix.Adapters;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.ViewModels
{
    /// <summary>
    /// The query editor (<see cref="UI.Windows.QueryEditorWindow"/>, shown for a match control by the query editor window
    /// service): the control's query, edited as text. The result is the edited query on Submit and the control's own
    /// query otherwise, which the service takes as no change.
    /// </summary>
    public class QueryEditorViewModel : BindableBase, IDialogResultProvider<string>, IDialogInitializer
    {
        private string mQuery;
        private bool mCloseWindow;

        public QueryEditorViewModel(ICommandFactory commandFactory)
        {
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public string Query
        {
            get => mQuery;
            set
            {
                mQuery = value;
                RaisePropertyChanged(nameof(Query));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public string Result { get; private set; }

        public void InitializeDialog(object arguments = null)
        {
            var control = arguments as MatchControl ?? throw new ArgumentException($"Expected argument of {typeof(MatchControl)} type.");
            Query = control.Query;
            Result = control.Query;
        }

        protected internal void SubmitExecute(object parameter)
        {
            Result = Query;
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
        }
    }
}
