/*
 * Runs a dialog that sends a typed query to an AI method generation service on a background
 * thread, then either turns the returned code into a script file or hands back the raw code.
 * InitializeDialog sets which of the two happens and should be called before RunCommand runs;
 * without it the flag stays false and raw code is returned. RunExecute checks the query and starts
 * the worker thread, InternalRunQuery does the generation and builds Result, and UI updates from
 * the worker go through the UI thread invoker. CloseWindow is shared by both threads: CloseExecute
 * sets it, and the worker reads it to drop a result the user no longer wants.
 */
using Torrovio.AI.Design.Models;
using Torrovio.AI.Design.Services;
using Torrovio.AI.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;


namespace Torrovio.AI.Design.ViewModels
{
    [Service(typeof(AIScriptQueryViewModel), ServiceType.NonSingleton, SupportedContainers.WebStudio)]
    public class AIScriptQueryViewModel : ModelBindableBase, IDialogResultProvider<AIScriptResult>, IDialogInitializer
    {
        private readonly IAIEngine mAIEngine;
        private readonly IAIMethodGenerationService mAIMethodGenerationService;
        private readonly IScriptGeneratorService mScriptGenerationService;
        private readonly IProcessingIndicator mProcessingIndicator;
        private readonly IThreadFactory mThreadFactory;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        private readonly ILogger mLogger;
        private bool mCloseWindow;
        private string mQuery;
        private string mQueryResults;
        private bool mGenerateScript;

        /// <summary>
        /// Sets only placeholder text; no services or commands are assigned, so RunCommand and
        /// CloseCommand stay null on this instance.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public AIScriptQueryViewModel()
        {
            Query = string.Empty;
            QueryResults = "AI query results";
        }

        public AIScriptQueryViewModel(IDIProvider serviceProvider 
            , ICommandFactory commandFactory
            , IAIMethodGenerationService aIMethodGenerationService, IScriptGeneratorService scriptGeneratorService
            , IProcessingIndicator processingIndicator, IThreadFactory threadFactory, IUIThreadInvoker uIThreadInvoker
            , ILogger logger, IAIEngine aiEngine)
            : base(serviceProvider)
        {
            mAIMethodGenerationService = aIMethodGenerationService;
            mScriptGenerationService = scriptGeneratorService;
            mProcessingIndicator = processingIndicator;
            mThreadFactory = threadFactory;
            mUIThreadInvoker = uIThreadInvoker;
            mLogger = logger;
            mAIEngine = aiEngine;

            RunCommand = commandFactory.CreateCommand(RunExecute);
            CloseCommand = commandFactory.CreateCommand(CloseExecute);
        }

        /// <summary>
        /// Stays null until the worker succeeds, and CloseExecute resets it to null, so a dialog
        /// the user closed reports no result.
        /// </summary>
        public AIScriptResult Result { get; protected internal set; }

        #region IDialogInitializer Implementation

        /// <summary>
        /// Accepts only a boxed bool. True makes the worker write a script file and return its
        /// Path; false returns the generated Code. A null argument throws ArgumentNullException and
        /// any other type throws ArgumentException.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException(nameof(arguments));

            if (!(arguments is bool result))
                throw new ArgumentException($"Parameter is not of type {typeof(bool)}.", nameof(arguments));

            mGenerateScript = result;
        }
        #endregion

        #region UI Bindable properties - Commands

        public ICommand RunCommand { get; }
        public ICommand CloseCommand { get; }
        #endregion

        #region UI Bindable properties - Other Properties

        /// <summary>
        /// Serves both as the binding that closes the view and as the cancel flag the worker thread
        /// reads.
        /// </summary>
        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged();
            }
        }

        public string Query
        {
            get => mQuery;
            set
            {
                mQuery = value;
                RaisePropertyChanged();
            }
        }

        public string QueryResults
        {
            get => mQueryResults;
            set
            {
                mQueryResults = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread and returns at once. A query of only spaces counts as empty and
        /// raises an error instead of starting work; every accepted call starts a new thread.
        /// </summary>
        protected internal void RunExecute(object parameter)
        {
            mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, $"Initiating script generation. Query: '{Query}'" );

            ClearErrors();

            if (string.IsNullOrWhiteSpace(Query))
            {
                RaiseError("Please enter some text to generate the script.");
                return;
            }

            var thread = mThreadFactory.CreateThread(InternalRunQuery);

            thread.Start();
        }

        /// <summary>
        /// A worker still inside Generate sees CloseWindow as true at its check and returns before
        /// it sets Result.
        /// </summary>
        protected internal void CloseExecute(object parameter)
        {
            mProcessingIndicator.Clear();
            Result = null;
            CloseWindow = true;
        }

        /// <summary>
        /// Always clears the errors and returns false.
        /// </summary>
        public override bool Validate()
        {
            ClearErrors();

            return false;
        }

        /// <summary>
        /// Runs on the worker thread created by RunExecute. The order of checks is cancel, service
        /// error, empty code, then script creation; each failure raises one error and returns
        /// without setting Result. No catch is present, so exceptions leave the method after the
        /// finally block runs.
        /// </summary>
        protected internal void InternalRunQuery()
        {
            try
            {
                mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, "Initiating AI query for requested script.");

                mProcessingIndicator.Show("Generating script with AI Assistant...", true);

                var code = mAIMethodGenerationService.Generate(mAIEngine, Query, out string methodName, out string error);

                mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, $"AI successfully returned method '{methodName}'.");
                mLogger.LogDebug<AIScriptQueryViewModel>(StudioLoggerConsts.AI, $"Code:\n{code}");

                // Generate can take long, so cancellation is checked only after it returns; a
                // close during the call drops the result here.
                if (CloseWindow)
                {
                    mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, "AI script generation is canceled.");
                    return;
                }

                // A non-empty error wins even when code was also returned, and that code is
                // discarded.
                if (!string.IsNullOrEmpty(error))
                {
                    // RaiseError touches bound state, so it is marshalled to the UI thread from
                    // this worker.
                    mUIThreadInvoker.Invoke(() => { RaiseError(error); });
                    return;
                }

                if (string.IsNullOrEmpty(code))
                {
                    mUIThreadInvoker.Invoke(() => { RaiseError("The result is empty, no code was generated."); });
                    return;
                }

                if (mGenerateScript)
                {
                    mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, $"Generating script for AI returned method '{methodName}'.");

                    // If no script file can be made, the dialog stays open with an error and
                    // Result stays null.
                    if (!mScriptGenerationService.TryGenerateScript(code, out string scriptFile))
                    {
                        mUIThreadInvoker.Invoke(() => { RaiseError("Error generating script."); });
                        return;
                    }

                    mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, $"Successfully generated script '{scriptFile}' with method '{methodName}'.");

                    Result = new AIScriptResult
                    {
                        Path = scriptFile,
                        Query = Query,
                    };
                }
                else
                {
                    mLogger.LogInformation<AIScriptQueryViewModel>(StudioLoggerConsts.AI, "Returning code without generating a new script.");

                    Result = new AIScriptResult
                    {
                        Code = code,
                        Query = Query,
                    };
                }

                // The indicator is cleared before the close is posted, so the window never closes
                // with the indicator still shown.
                mProcessingIndicator.Clear();
                mUIThreadInvoker.Invoke(() => { CloseWindow = true; });
            }
            finally
            {
                // Every early return and any exception leaves CloseWindow false unless the user
                // closed the dialog, so the indicator is cleared here. On success, and after
                // CloseExecute, it was already cleared.
                if (!CloseWindow)
                {
                    mProcessingIndicator.Clear();
                }
            }
        }
    }
}
