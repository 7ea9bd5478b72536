using System;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;

namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// View model of the UI visualizer window: given the value and its <see cref="IUIVisualizer"/>, it holds the
    /// visualizer's caption and control for the value; the dialog's result is the value itself.
    /// </summary>
    [Service(typeof(UIVisualizerViewModel), ServiceType.Transient, SupportedContainers.AppDomain)]
    public class UIVisualizerViewModel : BindableBase, IDialogResultProvider<object>, IDialogInitializer
    {
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is object[] args) || args.Length != 2 || !(args[1] is IUIVisualizer visualizer))
            {
                throw new ArgumentException($"Expected an argument of type {typeof(object[])} holding the value and its {typeof(IUIVisualizer)}.", nameof(arguments));
            }

            Result = args[0];
            Caption = visualizer.GetCaption(args[0]);
            Control = visualizer.GetControl(args[0]);
            RaisePropertyChanged(nameof(Caption));
            RaisePropertyChanged(nameof(Control));
        }

        public object Result { get; private set; }

        public string Caption { get; private set; }

        public ContentControl Control { get; private set; }
    }
}
