/*
 * Starts the dictionary editor. Diagnostics and the native search path are set up first, then
 * command-line options are parsed, and a TadEditorWindowV3 is shown with a
 * DirectFileContentBridgeService. Help or any invalid option value shows a message box and shuts
 * the application down before a window is created.
 */
using System.IO;
using System.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.Interop;

namespace Torrovio.Xray.DictionaryEditor;
/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        bool devMode = false;
        string? filePath = null;
        string? titlePrefix = null;
        // Runs before argument parsing, so it happens even when help or an error ends startup.
        InitializeScout();

        if (e.Args.Length > 0)
        {
            // The value after -t or -f is read without advancing the index, so the next pass
            // visits it too. A plain value matches no case and is ignored by the default branch.
            for (int index = 0; index < e.Args.Length; index++)
            {
                // Uppercasing and turning every dash into a slash make -f, -F and /f the same
                // option.
                switch (e.Args[index].ToUpper().Replace('-', '/'))
                {
                    case "/H":
                    case "/?":
                        MessageBox.Show($"Options:\n" +
                                        $"-f: Specify initial TAD file to open for editing, usage: -f <TadFilePath>\n" +
                                        $"-d: Launches editor in developer mode. This allows for new TAD creation or existing TAD modification.\n" +
                                        $"-t: Specify a title prefix for the TAD editor window, usage: -t <WindowTitlePrefix>",
                                        "Help", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Shutdown only requests exit; the return keeps OnStartup from going on to
                        // create the window.
                        Shutdown();
                        return;
                    case "/D":
                        devMode = true;
                        continue;
                    case "/T":
                        if (index + 1 >= e.Args.Length)
                        {
                            MessageBox.Show("No title prefix specified. Specify a path using: -t <WindowTitlePrefix>", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            Shutdown();
                            return;
                        }
                        titlePrefix = e.Args[index + 1];
                        continue;
                    case "/F":
                        if (index + 1 >= e.Args.Length)
                        {
                            MessageBox.Show("No file path specified. Specify a path using: -f <path>", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            Shutdown();
                            return;
                        }
                        // A later -f replaces an earlier one, and the file must exist at startup.
                        filePath = e.Args[index + 1];
                        if (!File.Exists(filePath))
                        {
                            MessageBox.Show("Invalid file path.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            Shutdown();
                            return;
                        }
                        continue;
                    default:
                        //ignore, maybe it's for TaskExecutive
                        continue;
                }
            }
        }
        // devMode, filePath and titlePrefix keep false, null and null when no options were given.
        global::RaltaRix.Services.IProjectXrayContentBridgeService bridgeService = new Torrovio.Xray.Service.DirectFileContentBridgeService();
        var window = new TadEditorWindowV3(devMode, filePath, titlePrefix, bridgeService);
        window.Show();
    }
    /// <summary>
    /// Diagnostic.Initialize runs before the native search path is resolved. The container holds a
    /// type resolution service built on that same container and a product search path service.
    /// GetNativeSearchPath reads from the container, and its result is handed to
    /// ScoutInterop.Initialize.
    /// </summary>
    private void InitializeScout()
    {
        Diagnostic.Initialize();

        // scout requrest a service interface for the native foundation path in order to properly resolve it.
        System.ComponentModel.Design.IServiceContainer serviceContainer = new System.ComponentModel.Design.ServiceContainer();
        serviceContainer.AddService<global::RaltaRix.TypeManagement.IExtendedTypeResolutionService>(new global::RaltaRix.TypeManagement.TypeResolutionService(serviceContainer), false);
        serviceContainer.AddService<Torrovio.Core.Shared.Services.IProductSearchPathService>(new global::RaltaRix.Updater.ProductSearchPathService(), false);
        string path = global::RaltaRix.Utils.NativeFileHelper.GetNativeSearchPath(serviceContainer);
        ScoutInterop.Initialize(path);
    }
}
