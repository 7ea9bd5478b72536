/*
 * Backs a dialog for choosing which events to fire for a control type. It shows a searchable list
 * of available events and an ordered list of selected ones that can be reordered by drag and drop.
 * InitializeDialog loads an EventsSelectionConfigModel into three collections: adapter events,
 * available events and the user's selection. UseAdapterSettings switches the selected view between
 * the adapter list and the user's list, and Submit returns no events in adapter mode or the user's
 * list otherwise. Message lists the control type's members marked with
 * SupportsHTMLEventsAttribute, found through the member service.
 */
using RaltaRix.Adapters.Design.Models;
using RaltaRix.Reflection;
using Torrovio.Applications.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Core.UI.DragDrop;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Torrovio.Applications.Design.ViewModels
{
    [RaltaRix.Service(typeof(EventsSelectionEditorViewModel))]
    public class EventsSelectionEditorViewModel : ModelBindableBase, IDialogResultProvider<EventsSelectionResult>, IDialogInitializer, IDragDropSource, IDragDropTarget
    {
        #region Private fields
        private readonly IMemberService mMemberService;
        private string mSelectedItem;
        private CollectionViewSource mAvailableItemsCollection;
        /// <summary>
        /// Source of AvailableItems, filtered by SearchText through OnFilter.
        /// </summary>
        protected internal ObservableCollection<string> mAvailableEvents;
        /// <summary>
        /// The only list that Add, Delete, ClearAll and drop change, and the list returned by
        /// Submit when adapter settings are off.
        /// </summary>
        protected internal ObservableCollection<string> mSelectedItems;
        /// <summary>
        /// Shown in place of mSelectedItems while UseAdapterSettings is true. No command here
        /// changes it.
        /// </summary>
        private ObservableCollection<string> mAdapterEvents;
        private string mHeader;
        private bool mCloseWindow;
        private bool mUseAdapterSettings;
        private bool mIsFromAdapter;
        private const string AVAILABLE_ITEMS_TOOLTIP = "Click + to add to the list of selected events.";
        private const string SELECTED_ITEMS_TOOLTIP = "Click Delete to remove the event from the list.\nDrag and drop to change the order of the events.";
        /// <summary>
        /// The {0} placeholder is filled with the text built by GetSupportedMembers.
        /// </summary>
        private const string SUPPORTED_PROPERTIES = "This property specifies events that should be triggered when the control's value is changed through automation. For this control type, the following methods/properties are impacted by these events: {0}.";
        private Type mControlType;
        private string mSearchText = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Sets only the header. The commands and the member service stay null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public EventsSelectionEditorViewModel()
        {
            Header = "Events to execute";
        }

        public EventsSelectionEditorViewModel(ICommandFactory commandFactory, IMemberService memberService)
        {
            mMemberService = memberService;

            CancelCommand = commandFactory.CreateCommand(CancelExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            AddCommand = commandFactory.CreateCommand(AddExecute);
            ClearAllCommand = commandFactory.CreateCommand(ClearAllExecute);
            DeleteCommand = commandFactory.CreateCommand(DeleteExecute);
            UseAdapterSettingsCommand = commandFactory.CreateCommand(UseAdapterSettingsExecute);
        }
        #endregion

        #region Implementation of IDialogResultProvider<EventsSelectionResult>

        public EventsSelectionResult Result { get; private set; }

        #endregion

        #region Implementation of IDialogInitializer

        /// <summary>
        /// Anything other than an EventsSelectionConfigModel throws ArgumentException.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (arguments is not EventsSelectionConfigModel model)
            {
                throw new ArgumentException($"Expected argument of {typeof(EventsSelectionConfigModel)} type.");                
            }
                        
            Header = model.Header;
            ControlType = model.ControlType;
            IsFromAdapter = model.IsFromAdapter;
            UseAdapterSettings = model.UseAdapterSettings;

            // Passing a null sequence to the ObservableCollection constructor throws
            // ArgumentNullException, so AdapterEvents and AvailableEvents must be non-null.
            mAdapterEvents = new ObservableCollection<string>(model.AdapterEvents);
            mAvailableEvents = new ObservableCollection<string>(model.AvailableEvents);

            mSelectedItems = new ObservableCollection<string>();
            // With no saved selection in adapter mode, the user's list starts as a copy of the
            // adapter events. For example, empty SelectedEvents with AdapterEvents
            // ["click","change"] gives both. Otherwise the saved selection is copied, or the list
            // stays empty when it is null.
            if ((model.SelectedEvents == null || !model.SelectedEvents.Any()) && UseAdapterSettings)
            {
                mSelectedItems.AddRange(model.AdapterEvents);
            }
            else if (model.SelectedEvents != null)
            {
                mSelectedItems.AddRange(model.SelectedEvents);
            }

            mAvailableItemsCollection = new CollectionViewSource { Source = mAvailableEvents };
            AvailableItems = mAvailableItemsCollection.View;

            // The selected view shows the adapter list or the user's list, depending on the
            // initial flag.
            SelectedItems = new CollectionViewSource { Source = UseAdapterSettings ? mAdapterEvents : mSelectedItems }.View;

            // From here on, SearchText limits the available items through OnFilter.
            mAvailableItemsCollection.Filter += OnFilter;

            // These properties have no raising setters, or depend on ControlType and the new
            // collections, so they are raised explicitly for the view.
            RaisePropertyChanged(nameof(AvailableItems));
            RaisePropertyChanged(nameof(SelectedItems));
            RaisePropertyChanged(nameof(AvailableItemsToolTip));
            RaisePropertyChanged(nameof(SelectedItemsToolTip));
            RaisePropertyChanged(nameof(Message));
            RaisePropertyChanged(nameof(UseAdapterSettings));
        }
        #endregion

        #region Public properties
        public ICommand CancelCommand { get; set; }

        public ICommand SubmitCommand { get; set; }

        public ICommand AddCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand ClearAllCommand { get; set; }

        public ICommand UseAdapterSettingsCommand { get; set; }

        public string AvailableItemsToolTip { get { return AVAILABLE_ITEMS_TOOLTIP; } }
        public string SelectedItemsToolTip { get { return SELECTED_ITEMS_TOOLTIP; } }
        public string Header
        {
            get { return mHeader; }
            set
            {
                mHeader = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        public Type ControlType
        {
            get
            {
                return mControlType;
            }
            set
            {
                mControlType = value;
                RaisePropertyChanged(nameof(ControlType));
            }
        }
        public bool IsFromAdapter
        {
            get
            {
                return mIsFromAdapter;
            }
            set
            {
                mIsFromAdapter = value;
                RaisePropertyChanged(nameof(IsFromAdapter));
            }
        }
        public ICollectionView SelectedItems { get; set; }

        public ICollectionView AvailableItems { get; set; }

        public bool UseAdapterSettings
        {
            get { return mUseAdapterSettings; }
            set
            {
                mUseAdapterSettings = value;
                RaisePropertyChanged(nameof(UseAdapterSettings));
            }
        }

        public string SelectedItem
        {
            get { return mSelectedItem; }
            set
            {
                mSelectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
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
        /// <summary>
        /// Must not be set before InitializeDialog, because AvailableItems is created there.
        /// Refresh re-runs OnFilter on every item.
        /// </summary>
        public string SearchText
        {
            get
            {
                return mSearchText;
            }
            set
            {
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
                AvailableItems.Refresh();
            }
        }
        /// <summary>
        /// Built on each read, so the view sees a new value only when the property change is
        /// raised.
        /// </summary>
        public string Message
        {
            get
            {
                return string.Format(SUPPORTED_PROPERTIES, GetSupportedMembers());
            }
        }
        #endregion

        /// <summary>
        /// Returns an empty string when no control type is set, which leaves Message ending in ":
        /// .".
        /// </summary>
        private string GetSupportedMembers()
        {
            if (ControlType == null)
            {
                return string.Empty;
            }

            // Only properties carrying the attribute are kept, each named with a " property"
            // suffix.
            var supportedProperties = mMemberService.GetProperties(ControlType, default(MemberFlags), PropertyFlags.None)
                .Where(prop => prop.GetCustomAttribute<RaltaRix.Applications.SupportsHTMLEventsAttribute>() != null)
                .Select(prop => prop.Name + " property");

            var supportedMethods = mMemberService.GetMethods(ControlType, default(MemberFlags))
                .Where(m => m.GetCustomAttribute<RaltaRix.Applications.SupportsHTMLEventsAttribute>() != null)
                .Where(m => m.IsSpecialName == false)
                .Select(m => m.Name + " method");

            // The separator is added only when both lists are non-empty. For example, property
            // Text and method SetText give "Text property, SetText method".
            string result = string.Join(", ", supportedProperties);
            if (supportedProperties.Any() && supportedMethods.Any())
            {
                result += ", ";
            }
            result += string.Join(", ", supportedMethods);

            return result;
        }

        #region Methods
        protected internal void CancelExecute(object parameter)
        {
            Result = new EventsSelectionResult(System.Windows.Forms.DialogResult.Cancel, null);
            CloseWindow = true;
        }

        protected internal void SubmitExecute(object parameter)
        {
            // Adapter mode returns null events rather than the adapter list.
            if (UseAdapterSettings)
            {
                Result = new EventsSelectionResult(System.Windows.Forms.DialogResult.OK, null);
            }
            else
            {
                Result = new EventsSelectionResult(System.Windows.Forms.DialogResult.OK, mSelectedItems);
            }
            CloseWindow = true;
        }

        /// <summary>
        /// The parameter must be a string. A duplicate is ignored, so each event appears at most
        /// once, and adding works on the user's list even while the adapter list is displayed.
        /// </summary>
        protected internal void AddExecute(object parameter)
        {
            if (parameter is not string model)
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(string)}");

            if (!mSelectedItems.Contains(model))
            {
                mSelectedItems.Add(model);
            }
        }

        protected internal void DeleteExecute(object parameter)
        {
            if (parameter is not string model)
                throw new ArgumentException($"{nameof(parameter)} must be of {typeof(string)}");

            // Removing an event that is not in the list changes nothing.
            mSelectedItems.Remove(model);
        }
        /// <summary>
        /// Reads the UseAdapterSettings value the view has already updated and rebuilds
        /// SelectedItems over the matching list. The property setter itself does not switch views.
        /// </summary>
        protected internal void UseAdapterSettingsExecute(object parameter)
        {
            if (UseAdapterSettings)
            {
                SelectedItems = new CollectionViewSource { Source = mAdapterEvents }.View;
            }
            else
            {
                SelectedItems = new CollectionViewSource { Source = mSelectedItems }.View;
            }
            RaisePropertyChanged(nameof(SelectedItems));
        }

        protected internal void ClearAllExecute(object parameter)
        {
            // Only the user's list is cleared. The adapter list stays intact.
            mSelectedItems.Clear();
        }


        /// <summary>
        /// The filter keeps every item while the search is blank. Otherwise it applies a
        /// case-sensitive ordinal match, so "Click" is rejected when searching "click".
        /// </summary>
        protected internal void OnFilter(object sender, FilterEventArgs e)
        {
            if (e.Item is not string item)
                throw new ArgumentException($"{nameof(e.Item)} must be of {typeof(string)}");

            if (string.IsNullOrWhiteSpace(SearchText))
            {
                e.Accepted = true;
                return;
            }

            e.Accepted = item.Contains(SearchText);
        }
        #endregion



        /// <summary>
        /// This format key is the one CanDropData and DropData look for.
        /// </summary>
        public void GetData(out string format, out object data)
        {
            format = "TORROVIO_MANAGE_PROPERTIES";
            data = SelectedItem;
        }
        public bool CanDragData()
        {
            return SelectedItem != null ? true : false;
        }
        /// <summary>
        /// Accepts any DataObject carrying the format, whatever the target.
        /// </summary>
        public bool CanDropData(object dataContext, object data)
        {
            if (data is not DataObject dataObject)
            {
                return false;
            }

            var selectedData = dataObject.GetData("TORROVIO_MANAGE_PROPERTIES");
            if(selectedData == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The dragged item moves to the target's index, which is read before removal. For example,
        /// dragging d onto b in [a,b,c,d] gives [a,d,b,c]. Dragging a onto c gives [b,c,a,d], so a
        /// downward move lands after the target.
        /// </summary>
        public void DropData(object dataContext, object data)
        {
            if (SelectedItem != null)
            {
                if (data is not DataObject dataObject)
                {
                    return;
                }

                if (dataContext is not string newItem)
                {
                    return;
                }

                var dragData = dataObject.GetData("TORROVIO_MANAGE_PROPERTIES");
                if (dragData is not string dragItem)
                {
                    return;
                }
                var targetIndex = mSelectedItems.IndexOf(newItem);
                // A target missing from the user's list, such as one from the adapter list, is
                // ignored.
                if (targetIndex < 0)
                {
                    return;
                }
                mSelectedItems.Remove(dragItem);
                mSelectedItems.Insert(targetIndex, dragItem);
            }
        }

    }
}
