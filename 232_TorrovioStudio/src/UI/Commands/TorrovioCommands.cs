using System.Windows;
using System.Windows.Input;

namespace Torrovio.Studio.UI.Commands
{
    /// <summary>
    /// The studio's own routed commands. Each command's Name is the name of its CommandType member:
    /// the command bindings map a command to its CommandType through that name.
    /// </summary>
    public static class TorrovioCommands
    {
        public static readonly RoutedUICommand Rename = Create("Rename", nameof(Rename));

        public static readonly RoutedUICommand OpenFolderInFileExplorer = Create("Open Folder in File Explorer", nameof(OpenFolderInFileExplorer));

        public static readonly RoutedUICommand CopyFullPath = Create("Copy Full Path", nameof(CopyFullPath));

        public static readonly RoutedUICommand RunAnalysis = Create("Run Analysis", nameof(RunAnalysis));

        public static readonly RoutedUICommand DeployAsset = Create("Deploy Asset", nameof(DeployAsset));

        public static readonly RoutedUICommand AddAsset = Create("Add Asset", nameof(AddAsset));

        public static readonly RoutedUICommand UpdateAsset = Create("Update Asset", nameof(UpdateAsset));

        public static readonly RoutedUICommand SaveAll = Create("Save All", nameof(SaveAll));

        public static readonly RoutedUICommand CloseAll = Create("Close All", nameof(CloseAll));

        public static readonly RoutedUICommand CloseWorkspace = Create("Close Project", nameof(CloseWorkspace));

        /// <summary>
        /// Shown only while the open project holds legacy unit tests.
        /// </summary>
        public static readonly VisibleCommand UpdateLegacyUnitTests = new VisibleCommand(Create("Update Legacy Unit Tests", nameof(UpdateLegacyUnitTests)));

        private static RoutedUICommand Create(string text, string name)
        {
            return new RoutedUICommand(text, name, typeof(TorrovioCommands));
        }
    }

    /// <summary>
    /// A routed command together with whether the studio shows it.
    /// </summary>
    public class VisibleCommand
    {
        public VisibleCommand(RoutedUICommand command)
        {
            Command = command;
        }

        public RoutedUICommand Command { get; }

        public Visibility CommandVisibility { get; set; } = Visibility.Collapsed;
    }
}
