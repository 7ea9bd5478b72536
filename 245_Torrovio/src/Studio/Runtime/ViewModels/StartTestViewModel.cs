namespace Torrovio.Studio.Runtime.ViewModels
{
    using System;
    using System.Reflection;
    using System.Windows.Input;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Messages;
    using Torrovio.Design.Models;
    using Torrovio.Design.Services;
    using Torrovio.Studio.Shared;
    using global::RaltaRix.Automation;

    /// <summary>
    /// View model of the start test control: the input values of the tested automation's entry point and whether its
    /// applications start. The test dialogs' view model (TestViewModel) hands it its arguments through
    /// <see cref="TestViewModelInitializedMessage"/>, the control service (autopilot) through <see cref="InitializeControl"/>;
    /// Start and Cancel answer with <see cref="TestViewModelCompletedMessage"/>. Start writes the values back into the
    /// input array it was given, where the callers read them.
    /// </summary>
    public class StartTestViewModel : BindableBase, IControlInitializer, IDisposable
    {
        private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
        private IEventAggregator mEventAggregator;
        private IAutomator mAutomator;
        private object[] mInputs;
        private IMethodDescriptor mMethodDescriptor;
        private bool mStartApplications;

        public StartTestViewModel(ICommandFactory commandFactory, IMethodDescriptorFactory methodDescriptorFactory, IEventAggregator eventAggregator)
        {
            mMethodDescriptorFactory = methodDescriptorFactory;
            mEventAggregator = eventAggregator;
            StartCommand = commandFactory.CreateCommand(StartExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            mEventAggregator.RegisterHandler<TestViewModelInitializedMessage>(TestViewModelInitializedHandler);
        }

        /// <summary>
        /// The input values of the entry point; null for an event test (no entry point).
        /// </summary>
        public IMethodDescriptor MethodDescriptor
        {
            get => mMethodDescriptor;
            private set
            {
                mMethodDescriptor = value;
                RaisePropertyChanged(nameof(MethodDescriptor));
            }
        }

        public bool StartApplications
        {
            get => mStartApplications;
            set
            {
                mStartApplications = value;
                RaisePropertyChanged(nameof(StartApplications));
            }
        }

        public ICommand StartCommand { get; }

        public ICommand CancelCommand { get; }

        /// <summary>
        /// Takes [automator, entry point, its input values, whether it uses adapters] to test an automation, or
        /// [automator, whether it uses adapters] to test an event; the applications start by default where it uses adapters.
        /// </summary>
        public void InitializeControl(object arguments = null)
        {
            if (!(arguments is object[] args) || (args.Length != 4 && args.Length != 2))
            {
                throw new ArgumentException("Expected 4 or 2 arguments.", nameof(arguments));
            }

            mAutomator = (IAutomator)args[0];
            StartApplications = (bool)args[args.Length - 1];
            mInputs = args.Length == 4 ? (object[])args[2] : null;
            MethodDescriptor = mInputs == null ? null : mMethodDescriptorFactory.GetDescriptor((MethodInfo)args[1], false, false);
            for (var index = 0; mInputs != null && index < mInputs.Length; index++)
            {
                MethodDescriptor.SetValue(index, mInputs[index]);
            }
        }

        public void Dispose()
        {
            mEventAggregator?.UnregisterHandler<TestViewModelInitializedMessage>(TestViewModelInitializedHandler);
            mEventAggregator = null;
        }

        protected internal void TestViewModelInitializedHandler(TestViewModelInitializedMessage message)
        {
            InitializeControl(message.Arguments);
        }

        protected internal void StartExecute(object parameter)
        {
            for (var index = 0; mInputs != null && index < mInputs.Length; index++)
            {
                mInputs[index] = MethodDescriptor.GetValue(index);
            }

            Complete(true);
        }

        protected internal void CancelExecute(object parameter)
        {
            Complete(false);
        }

        private void Complete(bool isSuccess)
        {
            var result = new TestDialogResult { IsSuccess = isSuccess, StartApplications = StartApplications };
            mEventAggregator.SendMessage(new TestViewModelCompletedMessage(mAutomator.Id, result));
        }
    }
}
