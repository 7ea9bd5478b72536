/*
 * Backs a dialog for editing a ProcessIdentifierModel, which holds an executable path, arguments,
 * an enabled flag and a list of match rules. InitializeDialog must run first: it keeps the passed
 * model and copies its values into bindable properties, wrapping the rules in a new observable
 * collection. While the dialog is open, the user can browse for a file, edit one rule through a
 * text-match editor dialog, or capture a window with the mouse, which reloads every field from the
 * model the process identifier service finds under the pointer. Submit builds a model from the
 * fields and returns it as Result, and both Submit and Cancel stop capturing and set CloseWindow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Torrovio.Applications.Design.Services;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.Utils;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Applications.Design.ViewModels
{
    [RaltaRix.Service(typeof(EmulatorDetailsViewModel))]
    public class EmulatorDetailsViewModel : ModelBindableBase, IDialogResultProvider<ProcessIdentifierModel>, IDialogInitializer
    {
        #region Private fields
        private readonly IProcessIdentifierService mProcessIdentifierService;
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IMouseCapturingService mMouseCapturingService;
        private readonly IDialogService mDialogService;

        private bool mCloseWindow;
        private string mPath;
        private string mArguments;
        private bool mEnabled;
        private ProcessIdentifierModel mModel;
        /// <summary>
        /// Update replaces this source wholesale. Its Source is the ObservableCollection that
        /// EditMatchRuleExecute changes in place and that SubmitExecute reads back.
        /// </summary>
        private CollectionViewSource mMatchRules;
        #endregion

        #region Constructors
        /// <summary>
        /// Fills fixed sample values and two sample rules. No services or commands are set, so on
        /// this instance every command and service field stays null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public EmulatorDetailsViewModel()
        {
            Path = "path";
            Arguments = "args";
            Enabled = true;
            mMatchRules = new CollectionViewSource
                          {
                              Source = new ObservableCollection<ProcessIdentifierMatchRule>()
                                       {
                                           new ProcessIdentifierMatchRule()
                                           {
                                               Name = "Window Title",
                                               TextMatchData = new TextMatchData() {Text = "Text 1"}
                                           },
                                           new ProcessIdentifierMatchRule()
                                           {
                                               Name = "Class Name",
                                               TextMatchData = new TextMatchData() {Text = "Text 2"}
                                           }
                                       }
                          };
        }

        /// <summary>
        /// Each command wraps one Execute method. No editing state is loaded until InitializeDialog
        /// runs.
        /// </summary>
        public EmulatorDetailsViewModel(ICommandFactory commandFactory, IProcessIdentifierService processIdentifierService, ISelectionDialogService selectionDialogService,
            IMouseCapturingService mouseCapturingService, IDialogService dialogService)
        {
            mProcessIdentifierService = processIdentifierService;
            mSelectionDialogService = selectionDialogService;
            mMouseCapturingService = mouseCapturingService;
            mDialogService = dialogService;

            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            BrowseCommand = commandFactory.CreateCommand(BrowseExecute);
            StartCapturingCommand = commandFactory.CreateCommand(StartCapturingExecute);
            CaptureWindowCommand = commandFactory.CreateCommand(CaptureWindowExecute);
            StopCapturingCommand = commandFactory.CreateCommand(StopCapturingExecute);
            EditMatchRuleCommand = commandFactory.CreateCommand(EditMatchRuleExecute);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Holds the instance given to InitializeDialog. SubmitExecute replaces it only when the
        /// edited values differ.
        /// </summary>
        public ProcessIdentifierModel Model
        {
            get { return mModel; }
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        /// <summary>
        /// Raising this change is the signal for the view to close. Both SubmitExecute and
        /// CancelExecute set it to true.
        /// </summary>
        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                RaisePropertyChanged(nameof(Enabled));
            }
        }

        public string Path
        {
            get { return mPath; }
            set
            {
                mPath = value;
                RaisePropertyChanged(nameof(Path));
            }
        }

        public string Arguments
        {
            get { return mArguments; }
            set
            {
                mArguments = value;
                RaisePropertyChanged(nameof(Arguments));
            }
        }

        /// <summary>
        /// Returns null until a source exists. Update raises the change itself because it swaps the
        /// whole CollectionViewSource rather than going through a setter.
        /// </summary>
        public ICollectionView MatchRules { get { return mMatchRules?.View; } }

        public ICommand SubmitCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand EditMatchRuleCommand { get; }

        public ICommand BrowseCommand { get; }

        public ICommand StartCapturingCommand { get; set; }

        public ICommand CaptureWindowCommand { get; set; }

        public ICommand StopCapturingCommand { get; set; }

        /// <summary>
        /// Stays null unless SubmitExecute runs. Cancelling leaves it as it was.
        /// </summary>
        public ProcessIdentifierModel Result { get; set; }
        #endregion

        #region Implementation of IDialogInitializer
        /// <summary>
        /// A null argument throws ArgumentNullException and any other type throws
        /// ArgumentException. Update may write default rules into the passed model's own
        /// MatchRules.
        /// </summary>
        public void InitializeDialog(object argument = null)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(nameof(argument));
            }
            if (!(argument is ProcessIdentifierModel model))
            {
                throw new ArgumentException($"Argument of {typeof(ProcessIdentifierModel)} is expected.", nameof(argument));
            }

            Model = model;

            Update(Model);
        }
        #endregion
        #region Methods

        /// <summary>
        /// Capture is stopped before the result is built, so a submit made while capturing leaves
        /// no capture running.
        /// </summary>
        protected internal void SubmitExecute(object parameter)
        {
            mProcessIdentifierService.StopCapturing();

            // MatchRules receives the live ObservableCollection, not a copy, including any rules
            // replaced through EditMatchRuleExecute. The IList cast succeeds because
            // ObservableCollection implements it.
            var processIdentifier = new ProcessIdentifierModel
                                    {
                                        Enabled = Enabled,
                                        ExePath = Path,
                                        Arguments = Arguments,
                                        MatchRules = mMatchRules?.Source as IList<ProcessIdentifierMatchRule>
                                    };

            // When IsEqual reports no difference, Result is the original instance rather than the
            // new one.
            if (!Model.IsEqual(processIdentifier))
            {
                Model = processIdentifier;
            }

            Result = Model;
            CloseWindow = true;
        }


        /// <summary>
        /// Result is not touched, so a cancelled dialog yields whatever Result already held.
        /// </summary>
        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
            mProcessIdentifierService.StopCapturing();
        }

        /// <summary>
        /// The parameter must be a FrameworkElement, and the mouse is captured to it before the
        /// process service starts capturing.
        /// </summary>
        protected internal void StartCapturingExecute(object parameter)
        {
            if (!(parameter is FrameworkElement window))
            {
                throw new ArgumentException($"Argument of {typeof(FrameworkElement)} is expected.", nameof(parameter));
            }

            mMouseCapturingService.Capture(window);
            mProcessIdentifierService.StartCapturing();
        }

        protected internal void StopCapturingExecute(object parameter)
        {
            // Returns early without a mouse capture, so the process service is told to stop only
            // when a capture was active.
            if (!mMouseCapturingService.IsCaptured())
            {
                return;
            }
            mMouseCapturingService.ReleaseCapture();
            mProcessIdentifierService.StopCapturing();
        }

        /// <summary>
        /// Acts only while the mouse is captured. The pointer position relative to the window is
        /// turned into a screen point and passed to the service.
        /// </summary>
        protected internal void CaptureWindowExecute(object parameter)
        {
            if (!(parameter is FrameworkElement window))
            {
                throw new ArgumentException($"Argument of {typeof(FrameworkElement)} is expected.", nameof(parameter));
            }

            if (!mMouseCapturingService.IsCaptured())
            {
                return;
            }

            var mousePoint = mMouseCapturingService.GetMouseScreenPoint(window);

            var processIdentifier = mProcessIdentifierService.GetProcessIdentifierModel(mousePoint);
            // A null lookup changes nothing. On a hit, all fields and rules are reloaded from the
            // found model and the mouse is captured to the window again.
            if (processIdentifier != null)
            {
                Update(processIdentifier);
                mMouseCapturingService.Capture(window);
            }
        }

        /// <summary>
        /// The rule to replace is found by Name, not by reference, so the first rule with the same
        /// name is the one replaced.
        /// </summary>
        protected internal void EditMatchRuleExecute(object parameter)
        {
            if (!(parameter is ProcessIdentifierMatchRule oldMatchRule))
            {
                throw new ArgumentException($"Argument of {typeof(ProcessIdentifierMatchRule)} is expected.", nameof(parameter));
            }

            // The source is an ObservableCollection once Update or the parameterless constructor
            // has run. Any other source throws.
            var earlyMatchRules = mMatchRules?.Source as ObservableCollection<ProcessIdentifierMatchRule>;

            if (earlyMatchRules == null)
            {
                throw new ApplicationException("Match rules are invalid.");
            }

            //Get the text matcher from the user
            var processIdentifierMatchRuleIndex = earlyMatchRules.IndexOf(earlyMatchRules.FirstOrDefault(rule => rule.Name == oldMatchRule.Name));
            // A rule whose name is not in the list is ignored.
            if (processIdentifierMatchRuleIndex < 0)
            {
                return;
            }

            var matchData = mDialogService.ShowDialog<ITextMatchRuleEditorWindow, TextMatchData>(oldMatchRule.TextMatchData);
            // A null result from the editor dialog leaves the rule unchanged.
            if (matchData == null)
            {
                return;
            }

            var newMatchRule = new ProcessIdentifierMatchRule(oldMatchRule.Name, matchData);
            // Assigning through the indexer swaps in a new rule object and raises a replace
            // notification so the view refreshes. The old rule is not modified.
            earlyMatchRules[processIdentifierMatchRuleIndex] = newMatchRule;
        }

        /// <summary>
        /// Offers executable, batch and all-files filters. An empty or whitespace result, such as a
        /// cancelled dialog, leaves Path as it was.
        /// </summary>
        protected internal void BrowseExecute(object parameter)
        {
            var fileTypes = new[]
                            {
                                new FileBrowseFilter("Executable Files (*.exe)", "*.exe"),
                                new FileBrowseFilter("Batch Files (*.bat;*.cmd)", "*.bat;*.cmd"),
                                new FileBrowseFilter("All Files (*.*)", "*.*")
                            };
            string filename = mSelectionDialogService.GetFileName("Select path", string.Empty, fileTypes);

            if (!string.IsNullOrWhiteSpace(filename))
            {
                Path = filename;
            }
        }

        /// <summary>
        /// Loads every editable field from the model. InitializeDialog calls it with the dialog's
        /// model, and CaptureWindowExecute calls it with a captured one.
        /// </summary>
        private void Update(ProcessIdentifierModel model)
        {
            Path = model.ExePath;
            Arguments = model.Arguments;
            Enabled = model.Enabled;

            // A null or empty rule list is replaced on the model itself by "Window Title" and
            // "Class Name" rules with empty match data. For example, a captured model with no
            // rules gains those two.
            if (model.MatchRules == null || !model.MatchRules.Any())
            {
                model.MatchRules = new List<ProcessIdentifierMatchRule>()
                                   {
                                       new ProcessIdentifierMatchRule("Window Title", TextMatchData.Empty),
                                       new ProcessIdentifierMatchRule("Class Name", TextMatchData.Empty)
                                   };
            }

            // The rules are copied into a new ObservableCollection. Later edits therefore replace
            // entries there, not in the model's list.
            mMatchRules = new CollectionViewSource { Source = new ObservableCollection<ProcessIdentifierMatchRule>(model.MatchRules) };
            RaisePropertyChanged(nameof(MatchRules));
        }
        #endregion
    }
}
