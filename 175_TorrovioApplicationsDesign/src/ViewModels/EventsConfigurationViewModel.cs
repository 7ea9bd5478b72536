/*
 * Backs a dialog that shows one row per control type with its before and after events.
 * InitializeDialog takes an object array of exactly four items, checked by position: a header
 * string, a dictionary from control type to events, a bool for adapter origin and an adapter
 * dictionary. PopulateData then builds one EventsConfigurationModel per entry and selects the
 * first row. Submit returns the row collection with OK, Cancel returns Cancel with no rows, and
 * both set CloseWindow.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Models;
using RaltaRix.Adapters.Design.Service;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Applications.Design.ViewModels
{
    [RaltaRix.Service(typeof(EventsConfigurationViewModel))]
    public class EventsConfigurationViewModel : BindableBase, IDialogResultProvider<EventsConfigurationResult>, IDialogInitializer
    {
        #region Private fields
        private bool mCloseWindow;
        private string mHeader;
        private const string NODE = "Node";
        private ObservableCollection<EventsConfigurationModel> mEventsConfigurationModels;
        private EventsConfigurationModel mSelectedItem;
        private bool mIsFromAdapter;
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the commands null, so this instance cannot submit or cancel.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public EventsConfigurationViewModel()
        {
        }

        public EventsConfigurationViewModel(ICommandFactory commandFactory)
        {
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
        }
        #endregion

        #region Implementation of IDialogInitializer

        /// <summary>
        /// Each check throws ArgumentException. Every check is by position.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (arguments is not object[] argumentsList)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type.");
            }

            // Ensure exactly 4 arguments are provided
            if (argumentsList.Length != 4)
            {
                throw new ArgumentException($"Expected 4 arguments but got {argumentsList.Length}");
            }

            // Validate and cast each argument
            if (argumentsList[0] is not string header)
            {
                throw new ArgumentException($"Expected argument of {typeof(string)} type.");
            }

            // Items 1 and 3 have the same type, so swapping them passes validation. The position
            // alone decides which dictionary builds the rows.
            if (argumentsList[1] is not Dictionary<Type, string[]> controlEventsDictionary)
            {
                throw new ArgumentException($"Expected argument of {typeof(Dictionary<Type, string[]>)} type.");
            }

            // A boxed bool is unboxed here, and a missing or null value fails the check.
            if (argumentsList[2] is not bool isFromAdapter)
            {
                throw new ArgumentException($"Expected argument of {typeof(bool)} type.");
            }

            if (argumentsList[3] is not Dictionary<Type, string[]> adapterEventsDictionary)
            {
                throw new ArgumentException($"Expected argument of {typeof(Dictionary<Type, string[]>)} type.");
            }

            Header = header;
            mIsFromAdapter = isFromAdapter;
            PopulateData(controlEventsDictionary, adapterEventsDictionary);
        }

        public EventsConfigurationResult Result { get; set; }

        /// <summary>
        /// Every row shares the same adapter dictionary instance and the same adapter flag.
        /// </summary>
        private void PopulateData(Dictionary<Type, string[]> controlEventsDictionary, Dictionary<Type, string[]> adapterEventsDictionary)
        {
            mEventsConfigurationModels = new ObservableCollection<EventsConfigurationModel>();
            foreach (KeyValuePair<Type, string[]> keyValuePair in controlEventsDictionary)
            {
                EventsConfigurationModel model = new EventsConfigurationModel();
                model.IsFromAdapter = mIsFromAdapter;
                model.ControlTypeToEvents = adapterEventsDictionary;
                model.ControlType = keyValuePair.Key;
                // Only the first and last strings are used. For example, ["A","B","C"] gives
                // before "A" and after "C", and a one-element array gives the same value to both.
                // An empty array throws InvalidOperationException.
                model.EventsBefore = keyValuePair.Value.First();
                model.EventsAfter = keyValuePair.Value.Last();
                mEventsConfigurationModels.Add(model);
            }
            // First throws InvalidOperationException when the control dictionary is empty.
            SelectedItem = mEventsConfigurationModels.First();
            // The field was assigned directly, bypassing the setter, so the change is raised here.
            RaisePropertyChanged(nameof(EventsConfigurationModels));
        }

        #endregion
        #region Public Properties
        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        public string Header
        {
            get { return mHeader; }
            set
            {
                mHeader = value;
                RaisePropertyChanged(nameof(Header));
            }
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

        public EventsConfigurationModel SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public ObservableCollection<EventsConfigurationModel> EventsConfigurationModels
        {
            get { return mEventsConfigurationModels; }
            private set
            {
                mEventsConfigurationModels = value;
                RaisePropertyChanged(nameof(EventsConfigurationModels));
            }
        }
        #endregion
        #region Methods

        protected internal void CancelExecute(object obj)
        {
            // The result carries no rows when cancelled.
            Result = new EventsConfigurationResult(System.Windows.Forms.DialogResult.Cancel, null);
            CloseWindow = true;
        }
        protected internal void SubmitExecute(object obj)
        {
            // The live row collection is returned, including any edits the user made to its rows.
            Result = new EventsConfigurationResult(System.Windows.Forms.DialogResult.OK, EventsConfigurationModels);
            CloseWindow = true;
        }
        #endregion

    }
}
