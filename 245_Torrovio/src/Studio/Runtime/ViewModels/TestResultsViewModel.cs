/*
 * Fills a results screen after an automation has been test-run, then reports the user's next
 * choice back to the view. The constructor builds the commands and registers for
 * ResultsViewModelInitializedMessage; when that message arrives, InitializeControl unpacks five
 * arguments. It builds a method descriptor whose parameters are tagged as sensitive or given a
 * visualizer editor, copies the recorded parameter values and return value into it, and sets the
 * error text and visibility flags. Each closing command stores a TestResult and sends
 * ResultsViewModelCompletedMessage, and closing the automator's designer acts like Done. Dispose
 * removes both subscriptions.
 */
namespace Torrovio.Studio.Runtime.ViewModels
{
    using System;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Messages;
    using Torrovio.Design.Services;
    using Torrovio.Design.UI.Editors;
    using Torrovio.Exceptions;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Models;
    using Torrovio.Studio.Runtime.Models;
    using Torrovio.Studio.Runtime.Services;
    using Torrovio.Studio.Runtime.UI.Windows;
    using Torrovio.Studio.Shared;
    using global::RaltaRix.Automation;
    using global::RaltaRix.Design;
    using global::RaltaRix.DynamicMembers;
    using global::RaltaRix.Services;
    using global::RaltaRix.Utils;
    using global::RaltaRix.Utils.Extensions;
    using System.Collections.Generic;
    using System.Linq;
    using System.Drawing.Design;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Simple view model for the Automation Results UI.
    /// </summary>
    [Service(typeof(TestResultsViewModel), ServiceType.Instance)]
    public class TestResultsViewModel : BindableBase, IControlInitializer, IDisposable
    {
        /// <summary>
        /// Private backing fields.
        /// </summary>
        private string      mAutomationName;
        private string      mExitPointLabel;
        private string      mErrorMessage;
        private string      mErrorType;
        private string      mBeforeDescription;
        private string      mAfterDescription;
        private bool        mResultHasError;
        /// <summary>
        /// Starts Collapsed and only becomes Visible in InitializeControl; the other Visibility
        /// fields start at the enum default, which in WPF is Visible, until InitializeControl
        /// assigns them.
        /// </summary>
        private Visibility  mExitPointVisibility         = Visibility.Collapsed;
        private Visibility  mCloseApplicationsVisibility;
        private Visibility  mUnitTestVisibility;
        private Visibility  mReplayVisibility;
        private IMethodDescriptor mMethodDescriptor;
        private string      mStatusMessage;
        /// <summary>
        /// Captured only when the result holds an exception, and used by GetExceptionDetailsModel
        /// when the exception carries no creation time of its own.
        /// </summary>
        private DateTime    mExceptionTimestamp;
        
        private readonly IComponentInfoService      mComponentInfoService;
        private readonly IMethodDescriptorFactory   mMethodDescriptorFactory;
        private readonly IComponentIndexService     mComponentIndexService;
        private readonly ISensitiveDataService mSensitiveDataService; 
        private readonly ITypeExtensionService mTypeExtensionService;
        private readonly IUnitTestsCapabilitiesService mUnitTestsCapabilitiesService;
        private readonly IWorkspaceIndexService     mWorkspaceIndexService;
        private readonly IUnitTestsCreatorService mUnitTestsCreatorService;
        private readonly IErrorDetailsWindowService mErrorDetailsWindowService;
        private readonly IWindowManagementService mWindowManagementService;
        /// <summary>
        /// Not readonly because Dispose clears it after unregistering the handler.
        /// </summary>
        private IEventAggregator mEventAggregator;
        private readonly IUIVisualizerService mUIVisualizerService;
        /// <summary>
        /// Key for the return value in the attribute map passed to the descriptor factory,
        /// alongside the parameter names.
        /// </summary>
        private const    string                     RESULT_NAME = "Result";
        /// <summary>
        /// Shown through StatusMessage; InitializeControl picks TEST_ENCOUNTERED_AN_ERROR when the
        /// run threw and TEST_COMPLETED otherwise.
        /// </summary>
        protected internal const string TEST_COMPLETED                  = "Test completed.";
        protected internal const string TEST_ENCOUNTERED_AN_ERROR       = "Test encountered an error.";
        /// <summary>
        /// Not readonly because Dispose clears it after detaching the DesignerClosing handler.
        /// </summary>
        private IDesignerIndexService mDesignerIndexService;

        /// <summary>
        /// Default Constructor used for the intellisense designer.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TestResultsViewModel()
        {
            // Sample values so the designer has error text to render; no services are set in this
            // constructor.
            this.ErrorType    = "DivideByZero";
            this.ErrorMessage = "Cannot divide by zero.";
        }

        /// <summary>
        /// Initializes a new instance of the TestResultsViewModel class.
        /// </summary>
        /// <param name="commandFactory"> This command factory is used to create "clean" commands. </param>
        /// <param name="componentInfoService"> The component info service. </param>
        /// <param name="methodDescriptorFactory"> This service is used to create a MethodDescriptor from a ParametersInfo[]. </param>
        /// <param name="componentIndexService"> This service holds instances of items in the project. </param>
        /// <param name="sensitiveDataService"> This service indicates whether an object is sensitive or not. </param>
        /// <param name="typeExtensionService"> This service deals with type extensions. </param>
        /// <param name="unitTestsCapabilitiesService"> This service indicates whether IUnitTest creation is supported on a FileInformation object. </param>
        /// <param name="workspaceIndexService"> This indexer keeps track of all of the projects loaded into the environment. </param>
        /// <param name="unitTestsCreatorService"> This service launches the More Dialog. </param> 
        /// <param name="errorDetailsWindowService"> This service launches the ExceptionDetailsWindow. </param>
        /// <param name="windowManagementService"> Interface to indicate window management services. </param>
        /// <param name="eventAggregator"> This event aggregator is used to communicate with ResultsWindow. </param>
        /// <param name="uiVisualizerService"> This service IsUIVisualizer on a type. </param>
        /// <param name="designerIndexService"> This signals whenever a designer is closing. </param>
        public TestResultsViewModel(ICommandFactory commandFactory, 
                                    IComponentInfoService componentInfoService, 
                                    IMethodDescriptorFactory methodDescriptorFactory, 
                                    IComponentIndexService componentIndexService, 
                                    ISensitiveDataService sensitiveDataService, 
                                    ITypeExtensionService typeExtensionService, 
                                    IUnitTestsCapabilitiesService unitTestsCapabilitiesService, 
                                    IWorkspaceIndexService workspaceIndexService, 
                                    IUnitTestsCreatorService unitTestsCreatorService, 
                                    IErrorDetailsWindowService errorDetailsWindowService, 
                                    IWindowManagementService windowManagementService, 
                                    IEventAggregator eventAggregator, 
                                    IUIVisualizerService uiVisualizerService,
                                    IDesignerIndexService designerIndexService)
        {
            this.mComponentInfoService         = componentInfoService;
            this.mMethodDescriptorFactory      = methodDescriptorFactory;
            this.mComponentIndexService        = componentIndexService;
            this.mSensitiveDataService         = sensitiveDataService;
            this.mTypeExtensionService         = typeExtensionService;
            this.mUnitTestsCapabilitiesService = unitTestsCapabilitiesService;
            this.mWorkspaceIndexService        = workspaceIndexService;
            this.mUnitTestsCreatorService      = unitTestsCreatorService;
            this.mErrorDetailsWindowService    = errorDetailsWindowService;
            this.mWindowManagementService      = windowManagementService;
            
            this.mEventAggregator              = eventAggregator;
            this.mUIVisualizerService          = uiVisualizerService;
            this.mDesignerIndexService         = designerIndexService;
            
            // Every command is bound to one of the protected internal Execute methods below, which
            // receive the command parameter but ignore it.
            this.DoneCommand        = commandFactory.CreateCommand(this.DoneExecute);
            this.ReplayCommand      = commandFactory.CreateCommand(this.ReplayExecute);
            this.TestAgainCommand   = commandFactory.CreateCommand(this.TestAgainExecute);
            this.AddTestCaseCommand = commandFactory.CreateCommand(this.AddTestCaseExecute);
            this.ViewDetailsCommand = commandFactory.CreateCommand(this.ViewDetailsExecute);

            // Initialization is message-driven: the view model stays empty until this handler
            // passes the message arguments to InitializeControl, and Dispose removes the
            // registration.
            this.mEventAggregator.RegisterHandler<ResultsViewModelInitializedMessage>(this.ResultsViewModelInitializedHandler);
        }

        /// <summary>
        /// Sets up the view model to display the results of the automation properly.
        /// </summary>
        /// <param name="arguments"> An object array consisting of all of the arguments. </param>
        public void InitializeControl(object arguments = null)
        {
            // The default value of null is rejected, so callers must always pass the argument
            // array.
            if(arguments == null)
            {
                throw new ArgumentNullException(nameof(arguments));
            }

            // A value that is not an object array fails here with an InvalidCastException.
            object[] args = (object[])arguments;

            // Exactly five entries are required, and each is cast below in a fixed order, so a
            // wrong type at any position also throws.
            if(args.Length != 5)
            {
                throw new ArgumentException($"Expected to 5 arguments, but had {args.Length}", nameof(arguments));
            }
            // Order: automator, invoked MethodInfo, AutomationResult, close-applications flag,
            // has-exit-points flag.
            this.Automator             = (IAutomator)args[0];
            MethodInfo method          = (MethodInfo)args[1];
            this.AutomationResult      = (AutomationResult)args[2];
            bool      closeApplication = (bool)args[3];
            bool      hasExitPoints    = (bool)args[4];

            var                                         parameters     = method.GetParameters();
            // Maps each parameter name to the attributes the descriptor should attach to that
            // property.
            var                                         resultModifers = new Dictionary<string, List<Attribute>>();
            for(var index = 0; index < parameters.Length; index++)
            {
                ParameterInfo parameter = parameters[index];
                var attributes  = new List<Attribute>();
                //
                // Step 1: Determine whether the value is sensitive or not.
                //
                if(this.mTypeExtensionService.IsPrimitiveType(parameter.ParameterType))
                {
                    // Only primitive parameters are checked for sensitivity; a complex parameter
                    // never gets a SensitiveAttribute.
                    if(this.IsParameterSensitive(this.Automator, parameter.Name))
                    {
                        attributes.Add(new SensitiveAttribute());
                    }
                }

                //
                // Step 2: Determine whether the type has a UIVisualizer. 
                //
                if(parameter.ParameterType.IsComplex() && this.mUIVisualizerService.IsUIVisualizer(parameter.ParameterType))
                {
                    // Complex types that have a UI visualizer are edited through a modal
                    // visualizer editor instead of the default property editor.
                    attributes.Add(new EditorAttribute(typeof(ModalUIVisualizerEditor), 
                                                       typeof(UITypeEditor)
                                                      ));
                }
                // Every parameter gets an entry, even with an empty list, so the map is non-empty
                // whenever the method has at least one parameter.
                resultModifers.Add(parameter.Name, attributes);
            }

            // The return value is marked sensitive only if its type is primitive and the entry
            // point's result proxy is sensitive.
            if(this.mTypeExtensionService.IsPrimitiveType(method.ReturnType) && this.IsResultSensitive(this.Automator))
            {
                resultModifers.Add(TestResultsViewModel.RESULT_NAME,
                                   new List<Attribute>
                                   {
                                       new SensitiveAttribute()
                                   });
            }

            this.AutomationName  = this.mComponentInfoService.GetName(this.Automator);
            this.ResultHasError  = AutomationResult.ThrewException;
            this.StatusMessage   = ResultHasError ? TestResultsViewModel.TEST_ENCOUNTERED_AN_ERROR : TestResultsViewModel.TEST_COMPLETED;

            // Null replaces the map when it is empty, which happens only for a method with no
            // parameters and no sensitive primitive result.
            this.MethodDescriptor = this.mMethodDescriptorFactory.GetDescriptor(method, 
                                                                                !this.ResultHasError, 
                                                                                !this.ResultHasError, 
                                                                                resultModifers.Count > 0 ? resultModifers : null);
            // The descriptor's property count bounds how many recorded values can be written back.
            var propertyCount = this.MethodDescriptor.GetProperties().Count;

            // For example, with three recorded values but two descriptor properties, indexes 0 and
            // 1 are copied and the loop stops at index 2.
            for(var index = 0; index < AutomationResult.ParameterValues.Length; index++)
            {
                // Since the potential exists that we cannot accurately track a given parameter, we should not link it.
                if(index >= propertyCount)
                {
                    break;
                }
                
                // Values are matched to properties purely by position, so the recorded order must
                // follow the method's parameter order.
                this.MethodDescriptor.SetValue(index, AutomationResult.ParameterValues[index]);
            }

            // A result is only written when the run finished normally and the method returns
            // something.
            if(!this.ResultHasError && method.ReturnType != typeof(void))
            { 
                this.MethodDescriptor.SetResultValue(AutomationResult.Result);
            }

            // The exit point row appears only when the caller reports exit points, the run did not
            // throw and the automator actually defines at least one.
            if(hasExitPoints && !this.ResultHasError && this.Automator.GetExitPoints().Any())
            {
                this.ExitPointVisibility = Visibility.Visible;
                // A blank or whitespace executed exit point is shown as "(none)".
                this.ExitPointLabel      = string.IsNullOrWhiteSpace(AutomationResult.ExitPointExecuted) ? "(none)" : AutomationResult.ExitPointExecuted;
            }
            

            if(this.ResultHasError)
            {
                // The time of initialization stands in for when the error happened, for exceptions
                // that record no time themselves.
                this.mExceptionTimestamp = DateTime.Now;
                var realException   = AutomationResult.ExceptionThrown.GetRealException();
                // Shows the outer type and the type returned by GetRealException joined by an
                // arrow, for example "A → B" for an outer A resolving to B.
                this.ErrorType      = $"{AutomationResult.ExceptionThrown.GetType().Name}" + " → " + realException.GetType().Name;
                // The message comes from the outer exception, not the one GetRealException
                // returned.
                this.ErrorMessage   = AutomationResult.ExceptionThrown.Message;
            }

            this.CloseApplicationsVisibility = closeApplication ? Visibility.Visible : Visibility.Collapsed;

            // Looks up the automator's workspace file by the string form of its id; without one,
            // the early return skips the unit test and replay flags and the DesignerClosing
            // subscription.
            var scriptObject = this.mWorkspaceIndexService.GetFileById(this.Automator.Id.ToString());
            if(scriptObject is null)
            {
                return;
            }
            
            // The unit test action needs both exit points and support from the capabilities
            // service for this file.
            this.UnitTestVisibility = hasExitPoints && this.mUnitTestsCapabilitiesService.SupportsUnitTests(scriptObject) ? Visibility.Visible : Visibility.Collapsed;
            this.ReplayVisibility   = hasExitPoints ? Visibility.Visible : Visibility.Collapsed;

            // Lets the dialog close itself through DoneExecute when this automator's designer
            // closes; Dispose detaches it.
            this.mDesignerIndexService.DesignerClosing += this.DesignerIndexService_DesignerClosing;
        }

        /// <summary>
        /// Gets the model which contains the result of the results dialog.
        /// </summary>
        public TestResult Result { get; private set; }

        /// <summary>
        /// Clears necessary references.
        /// </summary>
        public void Dispose()
        {
            // Dropping these references keeps the automator and its result from living as long as
            // the view model.
            this.Automator         = null;
            this.AutomationResult  = null;
            // Each reference is checked and then nulled, so a second Dispose call skips both
            // blocks.
            if(this.mDesignerIndexService != null)
            {
                this.mDesignerIndexService.DesignerClosing -= this.DesignerIndexService_DesignerClosing;
                this.mDesignerIndexService = null;
            }

            if(this.mEventAggregator != null)
            {
                this.mEventAggregator.UnregisterHandler<ResultsViewModelInitializedMessage>(this.ResultsViewModelInitializedHandler);
                this.mEventAggregator = null;
            }
        }

        /// <summary>
       /// Gets the method descriptor which represents the result of the automator.
        /// </summary>
        public IMethodDescriptor MethodDescriptor
        {
            get => this.mMethodDescriptor;
            set
            {
                // Like every setter here, it raises PropertyChanged on every assignment, even when
                // the value is unchanged.
                this.mMethodDescriptor = value;
                this.RaisePropertyChanged(nameof(this.MethodDescriptor));
            }
        }

        /// <summary>
        /// Gets or sets whether the result has an error.
        /// </summary>
        public bool ResultHasError
        {
            get => this.mResultHasError;
            set
            {
                this.mResultHasError = value;
                this.RaisePropertyChanged(nameof(this.ResultHasError));
            }
        }

        /// <summary>
        /// Gets or sets the exit point label.  This takes the place of an actual-return value.
        /// </summary>
        public string ExitPointLabel
        {
            get => this.mExitPointLabel;
            set
            {
                this.mExitPointLabel = value;
                this.RaisePropertyChanged(nameof(this.ExitPointLabel));
            }
        }

        /// <summary>
        /// Gets or sets the error type (used if an error is thrown).
        /// </summary>
        public string ErrorType
        {
            get => this.mErrorType;
            set
            {
                this.mErrorType = value;
                this.RaisePropertyChanged(nameof(this.ErrorType));
            }
        }

        /// <summary>
        /// Gets or sets the error message (used if an error is thrown).
        /// </summary>
        public string ErrorMessage
        {
            get => this.mErrorMessage;
            set
            {
                this.mErrorMessage = value;
                this.RaisePropertyChanged(nameof(this.ErrorMessage));
            }
        }

        /// <summary>
        /// Gets or sets the automation name.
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
        /// Gets or sets the description of the state of things before the automation runs.
        /// </summary>
        public string BeforeDescription
        {
            get => this.mBeforeDescription;
            set
            {
                this.mBeforeDescription = value;
                this.RaisePropertyChanged(nameof(this.BeforeDescription));
            }
        }

        /// <summary>
        /// Gets or sets the description of the state of things after the automation runs.
        /// </summary>
        public string AfterDescription
        {
            get => this.mAfterDescription;
            set
            {
                this.mAfterDescription = value;
                this.RaisePropertyChanged(nameof(this.AfterDescription));
            }
        }

        /// <summary>
        /// Gets or sets whether the exit point is visible.
        /// </summary>
        public Visibility ExitPointVisibility
        {
            get => this.mExitPointVisibility;
            set
            {
                this.mExitPointVisibility = value;
                this.RaisePropertyChanged(nameof(this.ExitPointVisibility));
            }
        }

        /// <summary>
        /// Gets or sets whether closeApplications should be shown at all.
        /// </summary>
        public Visibility CloseApplicationsVisibility
        {
            get => this.mCloseApplicationsVisibility;
            set
            {
                this.mCloseApplicationsVisibility = value;
                this.RaisePropertyChanged(nameof(this.CloseApplicationsVisibility));
            }
        }

        /// <summary>
        /// Gets or sets whether unitTest should be shown at all.
        /// </summary>
        public Visibility UnitTestVisibility
        {
            get => this.mUnitTestVisibility;
            set
            {
                this.mUnitTestVisibility = value;
                this.RaisePropertyChanged(nameof(this.UnitTestVisibility));
            }
        }

        /// <summary>
        /// Gets or sets whether replay should be shown at all.
        /// </summary>
        public Visibility ReplayVisibility
        {
            get => this.mReplayVisibility;
            set
            {
                this.mReplayVisibility = value;
                this.RaisePropertyChanged(nameof(this.ReplayVisibility));
            }
        }

        /// <summary>
        /// Gets or sets whether or not applications run as part of the automator should be closed afterwards.
        /// </summary>
        public bool CloseApplications { get; set; }
        
        /// <summary>
        /// Gets or sets the StatusMessage.
        /// </summary>
        public string StatusMessage
        {
            get => this.mStatusMessage;
            set
            {
                this.mStatusMessage = value;
                this.RaisePropertyChanged(nameof(this.StatusMessage));
            }
        }

        /// <summary>
        /// Gets or sets the automator being tested.
        /// </summary>
        protected internal IAutomator Automator { get; set; }

        /// <summary>
        /// Gets or sets the automation result.
        /// </summary>
        protected internal AutomationResult AutomationResult { get; set; }
        
        /// <summary>
        /// Gets the replay command.
        /// </summary>
        public ICommand ReplayCommand { get; }

        /// <summary>
        /// Gets the test again command.
        /// </summary>
        public ICommand TestAgainCommand { get; }

        /// <summary>
        /// Gets the done command.
        /// </summary>
        public ICommand DoneCommand { get; }

        /// <summary>
        /// Gets the add test case command.
        /// </summary>
        public ICommand AddTestCaseCommand { get; }

        /// <summary>
        /// Gets the command that launches the exception details window.
        /// </summary>
        public ICommand ViewDetailsCommand { get; }

        /// <summary>
        /// Sole entry point for InitializeControl in this class; the message arguments must be the
        /// five-element array it expects.
        /// </summary>
        protected internal void ResultsViewModelInitializedHandler(ResultsViewModelInitializedMessage message)
        {
            this.InitializeControl(message.Arguments);
        }

        protected internal void DoneExecute(object parameter)
        {
            // Done carries only the automator id and the checkbox state; the replay and test-again
            // flags stay at their defaults.
            this.Result = new TestResult { AutomationId = this.Automator.Id.ToString(), 
                                                          CloseApplications = this.CloseApplications };
            
            // Notify the view after finishing up the command execution.
            this.mEventAggregator.SendMessage(new ResultsViewModelCompletedMessage(this.Result));
        }

        protected internal void ReplayExecute(object parameter)
        {
            // Same as Done but with PerformReplay set.
            this.Result = new TestResult { AutomationId = this.Automator.Id.ToString(),
                                                          CloseApplications = this.CloseApplications,
                                                          PerformReplay = true };
            
            // Notify the view after finishing up the command execution.
            this.mEventAggregator.SendMessage(new ResultsViewModelCompletedMessage(this.Result));            
        }

        protected internal void TestAgainExecute(object parameter)
        {
            // Same as Done but with TestAgain set, asking for the automation to be run again.
            this.Result = new TestResult { AutomationId = this.Automator.Id.ToString(),
                                                          CloseApplications = this.CloseApplications,
                                                          TestAgain = true };

            // Notify the view after finishing up the command execution.
            this.mEventAggregator.SendMessage(new ResultsViewModelCompletedMessage(this.Result));
        }

        protected internal void AddTestCaseExecute(object parameter)
        {
            // If the creator service reports failure or cancellation, the dialog stays open and no
            // result is sent.
            if(!this.mUnitTestsCreatorService.CreateUnitTest(this.Automator.UniqueId,
                                                             string.Empty,
                                                             this.AutomationResult))
            {
                return;
            }
            
            // Unlike the other commands, this result carries no AutomationId.
            this.Result = new TestResult { CloseApplications = this.CloseApplications };

            // Notify the view after finishing up the command execution.
            this.mEventAggregator.SendMessage(new ResultsViewModelCompletedMessage(this.Result));
        }

        protected internal void ViewDetailsExecute(object parameter)
        {
            // The window is owned by the top-most ResultsWindow; the model passed in is null when
            // the result holds no exception.
            this.mErrorDetailsWindowService.ShowErrorDetailsWindow(this.GetExceptionDetailsModel(), this.mWindowManagementService.GetTopMostWindow<ResultsWindow>());
        }

        /// <summary>
        /// Follows the entry point to the parameter's proxy component and asks the sensitive data
        /// service about it; a missing entry point, an empty proxy id or an unindexed instance each
        /// yield false.
        /// </summary>
        protected internal bool IsParameterSensitive(IAutomator automator, string parameterName)
        {
            IParamHost entryPoint = automator.GetEntryPoint();
            if(entryPoint is null)
            {
                return false;
            }

            ComponentIdentity id  = entryPoint.GetParamProxyId(parameterName);
            if(ComponentIdentity.IsNullOrEmpty(id))
            {
                return false;
            }

            IComponent instance = this.mComponentIndexService.GetInstance(id);
            if(instance is null)
            {
                return false;
            }

            return this.mSensitiveDataService.IsSensitive(instance);
        }
        
        protected internal bool IsResultSensitive(IAutomator automator)
        {
            // The same chain as IsParameterSensitive, but it starts from the result proxy rather
            // than a named parameter.
            IResultHost entryPoint = automator.GetEntryPoint();
            if(entryPoint is null)
            {
                return false;
            }

            ComponentIdentity id  = entryPoint.GetResultProxyId();
            if(ComponentIdentity.IsNullOrEmpty(id))
            {
                return false;
            }

            IComponent instance = this.mComponentIndexService.GetInstance(id);
            if(instance is null)
            {
                return false;
            }

            return this.mSensitiveDataService.IsSensitive(instance);
        }

        protected internal void DesignerIndexService_DesignerClosing(object sender, FileInformationEventArgs e)
        {
            // The closing file's id is wrapped as a ComponentIdentity so it can be compared with
            // the automator's id.
            var newId = new ComponentIdentity(e.FileInfo.Id);
            if(newId == this.Automator.Id)
            {
                // Closing the designer of the automator under test finishes the dialog as if Done
                // had been pressed.
                this.DoneExecute(null);
            }
        }

        private ExceptionDetailsModel GetExceptionDetailsModel()
        {
            // Prefers the inner exception and falls back to the thrown one; with no exception at
            // all, the method returns null.
            Exception exception = this.AutomationResult.ExceptionThrown?.InnerException ??
                                  this.AutomationResult.ExceptionThrown;
            if(exception is null)
            {
                return null;
            }
            
            return new ExceptionDetailsModel
            {
                TimeStamp = (this.AutomationResult.ExceptionThrown as BaseApplicationException)?.CreatedDateTime ?? this.mExceptionTimestamp,
                Message = exception.Message,
                Stacktrace = exception.ToString(),
            };
        }
    }
}
