/*
 * Once the window has loaded, registers it as a child with a window activator service from its
 * view model's service provider, and unregisters it on Dispose.
 */
using System.Windows;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Services;
using Torrovio.Studio.UI.Controls;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.UI.Windows;

/// <summary>
/// Interaction logic for AutoPilotWindow.xaml
/// </summary>
public partial class AutopilotWindow : TorrovioAutopilotWindow, IDisposable
{
    private IWindowActivatorService? mWindowActivatorService;

    public AutopilotWindow()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    public void Dispose()
    {
        // Dispose does nothing if no service was found, and a second call does nothing.
        if (mWindowActivatorService is not null)
        {
            mWindowActivatorService.UnregisterChildWindow(this);
            mWindowActivatorService = null;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Unhooked first so registration runs at most once, even if Loaded fires again.
        Loaded -= OnLoaded;

        if (DataContext is BindableBase vm)
        {
            mWindowActivatorService = ((IServiceProvider?)vm.ServiceProvider)?.GetService<IWindowActivatorService>(false);
            mWindowActivatorService?.RegisterChildWindow(this);
        }
    }
}
