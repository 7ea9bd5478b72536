using System;
using System.Windows.Input;

using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// PickType editor ViewModel
    /// </summary>
    /// <remarks>
    /// Used by PowerForms to select the target class for a webform.
    /// </remarks>
    public class PickTypeEditorViewModel : BaseEditorViewModel
    {
        private readonly IPickTypeWindowService mPickTypeWindowService;

        /// <summary>
        /// Gets or sets the BrowseCommand to open the PickType dialog
        /// </summary>
        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Gets or sets the FilterType to apply to the PickType dialog
        /// </summary>
        public Type FilterType { get; set; }

        /// <inheritdoc cref="BaseEditorViewModel.Value"/>
        public override object Value
        {
            // Setting marks the editor dirty even when the same value is assigned again.
            get { return base.Value; }
            set
            {
                base.Value = value;
                IsEditorDirty = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PickTypeEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        /// <param name="pickTypeWindowService">
        /// Defines a dependency on <see cref="IPickTypeWindowService"/>
        /// </param>
        public PickTypeEditorViewModel(ICommandFactory commandFactory, IPickTypeWindowService pickTypeWindowService) : base(commandFactory)
        {
            mPickTypeWindowService = pickTypeWindowService;
            BrowseCommand = commandFactory.CreateCommand(BrowseExecute, null);
        }

        // (1) Open the PickType dialog by exposing a PickTypeFilterModel
        // (2) Sets the value from the dialog
        protected internal void BrowseExecute(object parameter)
        {
            // FilterType is pushed in by the view through a one-way-to-source binding; when it is
            // null the filter model carries null.
            var filter = new PickTypeFilterModel()
            {
                FilterType = FilterType
            };

            Type rules = mPickTypeWindowService.ShowPickTypeWindow(filter);
            // Null means no type was picked, so the current value stays and the editor is not
            // marked dirty.
            if (rules == null)
            {
                return;
            }

            // The value is the Type object itself, not its name; the read-only text box shows its
            // string form.
            Value = rules;
        }
    }
}
