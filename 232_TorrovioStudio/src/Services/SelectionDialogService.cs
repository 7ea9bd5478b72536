using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.Utils;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's file and folder pickers, owned by its top-most window. An extension is a pattern ("*.pAutomation",
    /// its own description) or a whole filter ("CSV Files|*.csv|XML Files|*.xml"). Each picker starts where it is
    /// told, else in <see cref="DefaultPath"/> (the user's documents). A cancelled picker gives null.
    /// </summary>
    [Service(typeof(ISelectionDialogService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class SelectionDialogService : ISelectionDialogService
    {
        private readonly IWindowManagementService mWindowManagementService;

        public SelectionDialogService(IWindowManagementService windowManagementService)
        {
            mWindowManagementService = windowManagementService;
        }

        public string DefaultPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public string GetDirectory(string description)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { Description = description, SelectedPath = DefaultPath, ShowNewFolderButton = true })
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        public string GetFileName(string description, string path, string extension)
        {
            return GetFileName(description, path, new[] { extension });
        }

        public string GetFileName(string description, string path, IEnumerable<string> extensions)
        {
            return Open(description, path, string.Join("|", extensions.Where(e => !string.IsNullOrEmpty(e)).Select(ToFilter)));
        }

        public string GetFileName(string description, string path, IEnumerable<FileBrowseFilter> extensionList)
        {
            return Open(description, path, string.Join("|", extensionList.Select(f => $"{f.Description}|{f.Pattern}")));
        }

        public string GetSaveFileName(string description, string defaultFileName, string extension)
        {
            var dialog = new SaveFileDialog { Title = description, FileName = defaultFileName, Filter = ToFilter(extension), InitialDirectory = DefaultPath, OverwritePrompt = true };
            return Show(dialog) ? dialog.FileName : null;
        }

        private string Open(string description, string path, string filter)
        {
            var dialog = new OpenFileDialog { Title = description, Filter = filter, CheckFileExists = true, Multiselect = false };
            dialog.InitialDirectory = !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : DefaultPath;
            return Show(dialog) ? dialog.FileName : null;
        }

        private bool Show(CommonDialog dialog)
        {
            var owner = mWindowManagementService.GetTopMostWindow();
            return (owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog()) == true;
        }

        // A bare pattern is its own description; a whole filter is taken as it stands.
        internal static string ToFilter(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return "All files|*.*";
            }
            return extension.Contains("|") ? extension : $"{extension}|{extension}";
        }
    }
}
