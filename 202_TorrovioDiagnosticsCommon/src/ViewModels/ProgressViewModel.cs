using System.Windows.Controls;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.Common.ViewModels;

/// <summary>
/// View model of the progress window: the view it shows.
/// </summary>
public class ProgressViewModel : BaseNotifyPropertyChanged, IProgressWindowContent
{
    private UserControl mContentView;

    public UserControl ContentView
    {
        get => mContentView;
        set
        {
            mContentView = value;
            RaisePropertyChanged(nameof(ContentView));
        }
    }
}
