using System;
using System.Collections.Generic;
using Torrovio.Shared;

using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

using Torrovio.Studio.Shared;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.Utils;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// File Open editor ViewModel
    /// </summary>
    /// <remarks>
    /// Used to select a file.
    /// </remarks>
    public class FileOpenEditorViewModel : BaseEditorViewModel
    {
        private readonly ILogger mLogger;
        private readonly ISelectionDialogService mSelectionDialogService;

        /// <summary>
        /// Gets or sets the BrowseCommand to open the file dialog
        /// </summary>
        public ICommand BrowseCommand { get; set; }

        /// <summary>
        /// Gets or sets the FileFilters to apply in the file dialog
        /// </summary>
        /// <remarks>
        /// We only filter <em>.dll</em> files.
        /// </remarks>
        public string[] FileFilters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileOpenEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public FileOpenEditorViewModel() : base(null)
        {
            // Each entry is "description|pattern". Only this constructor sets a default; the
            // injected constructor leaves it null unless the view pushes filters in.
            FileFilters = new[] { "Libraries|*.dll" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileOpenEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        /// <param name="logger">
        /// Defines a dependency on <see cref="ILogger"/>
        /// </param>
        /// <param name="selectionDialogService">
        /// Defines a dependency on <see cref="ISelectionDialogService"/>
        /// </param>
        public FileOpenEditorViewModel(ICommandFactory commandFactory, ILogger logger, ISelectionDialogService selectionDialogService) : base(commandFactory)
        {
            mLogger = logger;
            mSelectionDialogService = selectionDialogService;
            BrowseCommand = commandFactory.CreateCommand(BrowseExecute, null);
        }

        // (1) Open the file dialog
        // (2) Sets the value from the dialog
        protected internal void BrowseExecute(object parameter)
        {
            List<FileBrowseFilter> tFilters = new List<FileBrowseFilter>();

            // Null or empty filters fall back to one all-files entry, so the dialog always gets at
            // least one filter.
            if (FileFilters == null || FileFilters.Length == 0)
            {
                tFilters.Add(new FileBrowseFilter("All Files (*.*)", "*.*"));
            }
            else
            {
                foreach (var itFilters in FileFilters)
                {
                    // "Libraries|*.dll" splits into "Libraries" and "*.dll". An entry without a
                    // bar is passed as a single argument, and parts after a second bar are
                    // ignored.
                    string[] tFilterParts = itFilters.Split('|');

                    FileBrowseFilter take = tFilterParts.Length > 1
                        ? new FileBrowseFilter(tFilterParts[0], tFilterParts[1])
                        : new FileBrowseFilter(tFilterParts[0]);

                    tFilters.Add(take);
                }
            }

            // The current value seeds the dialog's initial file name; a null value passes null.
            string tLocation = mSelectionDialogService.GetFileName("Select file", Value?.ToString(), tFilters);
            // Null or empty means no file was chosen: the value is kept as it is and only a log
            // entry is written.
            if (string.IsNullOrEmpty(tLocation))
            {
                mLogger.LogInformation<FileOpenEditorViewModel>(ShellLoggerConsts.SHELL, "Location not set.");
                return;
            }

            Value = tLocation;
        }
    }
}
