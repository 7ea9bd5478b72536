namespace Torrovio.Studio.Runtime.ViewModels
{
    using System;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Messages;
    using Torrovio.RaltaRix.Models;
    using Torrovio.Studio.Shared;

    /// <summary>
    /// View model of the results window, as TestViewModel is of the test window: it hands the dialog's arguments to the
    /// results control (TestResultsViewModel) through <see cref="ResultsViewModelInitializedMessage"/> and closes with
    /// the <see cref="TestResult"/> the control answers with (<see cref="ResultsViewModelCompletedMessage"/>).
    /// </summary>
    public class ResultsViewModel : BindableBase, IDialogResultProvider<TestResult>, IDialogInitializer, IDisposable
    {
        private IEventAggregator mEventAggregator;
        private bool mCloseWindow;

        public ResultsViewModel(IEventAggregator eventAggregator)
        {
            mEventAggregator = eventAggregator;
        }

        public TestResult Result { get; private set; } = new TestResult();

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public void InitializeDialog(object arguments)
        {
            if (arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            mEventAggregator.SendMessage(new ResultsViewModelInitializedMessage(arguments));
            mEventAggregator.RegisterHandler<ResultsViewModelCompletedMessage>(ResultsViewModelCompletedHandler);
        }

        public void Dispose()
        {
            mEventAggregator?.UnregisterHandler<ResultsViewModelCompletedMessage>(ResultsViewModelCompletedHandler);
            mEventAggregator = null;
        }

        protected internal void ResultsViewModelCompletedHandler(ResultsViewModelCompletedMessage message)
        {
            Result = message.Result;
            CloseWindow = true;
        }
    }
}
