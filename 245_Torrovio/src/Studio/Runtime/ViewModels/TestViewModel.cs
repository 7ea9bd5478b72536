/*
 * Drives the Test dialog that stays open while an automation or event is tested. InitializeDialog
 * checks for four or two arguments and sets the automation name and a description. It then
 * forwards the same arguments in TestViewModelInitializedMessage and registers for
 * TestViewModelCompletedMessage. When that reply arrives, the handler stores its result and raises
 * CloseWindow. Dispose removes the registration so the aggregator no longer references this
 * instance.
 */
namespace Torrovio.Studio.Runtime.ViewModels
{
    using System;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Messages;
    using Torrovio.Design.Models;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using Torrovio.Studio.Shared;
    using global::RaltaRix.Automation;
    using global::RaltaRix.DynamicMembers;

    /// <summary>
    /// View model for the Test dialog.
    /// </summary>
    [Service(typeof(TestViewModel), ServiceType.Instance)]
    public class TestViewModel : ModelBindableBase,
        IDialogResultProvider<TestDialogResult>,
        IDialogInitializer,
        IDisposable
    {
        /// <summary>
        /// Not readonly because Dispose clears it after unregistering.
        /// </summary>
        private IEventAggregator    mEventAggregator;
        private readonly IComponentInfoService mComponentInfoService;

        /// <summary>
        /// Gets the publicly available results after a dialog close result.
        /// </summary>
        public TestDialogResult Result { get; private set; } = new TestDialogResult();

        /// <summary>
        /// Default constructor.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public TestViewModel()
        {
            // Sample text so the designer has a name to display.
            this.AutomationName = "AutomationName";
        }

        /// <summary>
        /// Initializes a new instance of the TestViewModel class.
        /// </summary>
        /// <param name="diProvider"> This DIProvider constructs the model. </param>
        /// <param name="eventAggregator"> This event aggregator communicates events to the TestView. </param>
        /// <param name="componentInfoService"> This provides info on components. </param>
        public TestViewModel(IDIProvider diProvider, 
                             IEventAggregator eventAggregator, 
                             IComponentInfoService componentInfoService) : base(diProvider)
        {
            this.mEventAggregator = eventAggregator;
            this.mComponentInfoService = componentInfoService;
        }

        /// <summary>
        /// Clears event handlers and anything that may make this class leak.
        /// </summary>
        public void Dispose()
        {
            // Registration happens in InitializeDialog, not the constructor; after the first call
            // the field is null, so a second Dispose does nothing.
            if(this.mEventAggregator != null)
            {
                this.mEventAggregator.UnregisterHandler<TestViewModelCompletedMessage>(this.TestViewModelCompletedHandler);
                this.mEventAggregator = null;
            }
        }

        /// <summary>
        /// Initializes the dialog with arguments.
        /// </summary>
        /// <param name="arguments"> Arguments used to set up this dialog. </param>
        public void InitializeDialog(object arguments)
        {
            if(arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // A value that is not an object array fails here with an InvalidCastException.
            object[] args = (object[])arguments;

            // 4 arguments to test an automation, 2 (the automator, whether it uses adapters) to test an event
            if(args.Length != 4 && args.Length != 2)
            {
                throw new ArgumentException($"Expected to 4 or 2 arguments, but had {args.Length}", nameof(arguments));
            }

            // The first argument must be an IAutomator in both the four- and two-argument forms.
            var automator       = (IAutomator)args[0];
            this.AutomationName = this.mComponentInfoService.GetName(automator);
            // A soft cast, so in the two-argument event form, whose second entry is not a method,
            // method becomes null.
            var method          = args[1] as DynamicMethodInfo;
            // AliasName is used only for a DynamicMethodInfo with a blank BlockTypeName; anything
            // else gets "Testing automation". Each branch also assigns Description itself, so the
            // setter runs and raises PropertyChanged twice.
            this.Description    = method != null && string.IsNullOrWhiteSpace(method.BlockTypeName) ? 
                                  this.Description = method.AliasName : 
                                  this.Description = "Testing automation";
            
            // The original argument array is forwarded unchanged, and the completion handler is
            // registered only after this message is sent.
            this.mEventAggregator.SendMessage(new TestViewModelInitializedMessage(arguments));
            this.mEventAggregator.RegisterHandler<TestViewModelCompletedMessage>(this.TestViewModelCompletedHandler);
        }

        /// <summary>
        /// Gets or sets whether the window should be closed or not.
        /// </summary>
        public bool CloseWindow
        {
            get => this.mCloseWindow;
            set
            {
                this.mCloseWindow = value;
                // Raises change notification so a binding can react when the handler sets it.
                this.RaisePropertyChanged(nameof(this.CloseWindow));
            } 
        }
        
        /// <summary>
        /// Gets or sets the description of the dialog.
        /// </summary>
        public string Description
        {
            get => this.mDescription;
            set
            {
                this.mDescription = value;
                this.RaisePropertyChanged(nameof(this.Description));
            }
        }

        /// <summary>
        /// Gets or sets the name of the automation being tested.
        /// </summary>
        public string AutomationName
        {
            get => this.mAutomationName;
            set
            {
                this.mAutomationName = value;
                this.RaisePropertyChanged(nameof(this.AutomationName));
            }
        }

        /// <summary>
        /// The result callback.
        /// </summary>
        /// <param name="message"> A signal containing the result details. </param>
        protected internal void TestViewModelCompletedHandler(TestViewModelCompletedMessage message)
        {
            // Result is stored before CloseWindow changes, so it is already set when the close
            // notification fires.
            this.Result = message.Result;
            this.CloseWindow = true;
        }
        private bool mCloseWindow;
        private string mAutomationName;
        private string mDescription;
    } 
}
