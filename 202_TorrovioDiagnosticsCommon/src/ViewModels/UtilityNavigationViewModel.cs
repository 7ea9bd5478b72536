using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Torrovio.Diagnostics.Common.Interfaces;

namespace Torrovio.Diagnostics.Common.ViewModels;

/// <summary>
/// View model of the navigation view: its pages in order, the page shown, and moving back and forward between them.
/// An external navigation manager, where one is used, also decides whether the view may move back or forward.
/// </summary>
public class UtilityNavigationViewModel : BaseNotifyPropertyChanged
{
    private int mCurrentIndex;
    private INavigationViewManager mNavigationManager;

    public UtilityNavigationViewModel()
    {
        NavBackCommand = new CommandHandler(NavBack, () => NavBackCanExecute);
        NavForwardCommand = new CommandHandler(NavForward, () => NavForwardCanExecute);
    }

    /// <summary>
    /// The pages, in order.
    /// </summary>
    public ObservableCollection<IDiagnosticsView> NavViews { get; } = new ObservableCollection<IDiagnosticsView>();

    /// <summary>
    /// The page shown.
    /// </summary>
    public IDiagnosticsView CurrentView => mCurrentIndex < NavViews.Count ? NavViews[mCurrentIndex] : null;

    public ICommand NavBackCommand { get; }

    public ICommand NavForwardCommand { get; }

    /// <summary>
    /// Whether there is a page before the shown one that may be moved to.
    /// </summary>
    public bool NavBackCanExecute => mCurrentIndex > 0 && (mNavigationManager == null || mNavigationManager.NavBackCanExecute);

    /// <summary>
    /// Whether there is a page after the shown one that may be moved to.
    /// </summary>
    public bool NavForwardCanExecute => mCurrentIndex < NavViews.Count - 1 && (mNavigationManager == null || mNavigationManager.NavForwardCanExecute);

    /// <summary>
    /// Sets the pages and shows the first.
    /// </summary>
    public void InitNavViews(List<IDiagnosticsView> navViews)
    {
        NavViews.Clear();
        foreach (IDiagnosticsView navView in navViews)
        {
            NavViews.Add(navView);
        }

        SetCurrentIndex(0);
    }

    /// <summary>
    /// Lets the navigation manager decide, with the pages' order, whether the view may move back or forward.
    /// </summary>
    public void UseExternalNavigationControl(INavigationViewManager navigationManager)
    {
        if (mNavigationManager != null)
        {
            mNavigationManager.PropertyChanged -= OnNavigationManagerPropertyChanged;
        }

        mNavigationManager = navigationManager;
        mNavigationManager.PropertyChanged += OnNavigationManagerPropertyChanged;
        RaiseNavigationChanged();
    }

    /// <summary>
    /// Shows the next page; on the last page nothing changes.
    /// </summary>
    public void NavForward()
    {
        if (mCurrentIndex < NavViews.Count - 1)
        {
            SetCurrentIndex(mCurrentIndex + 1);
        }
    }

    /// <summary>
    /// Shows the previous page; on the first page nothing changes.
    /// </summary>
    public void NavBack()
    {
        if (mCurrentIndex > 0)
        {
            SetCurrentIndex(mCurrentIndex - 1);
        }
    }

    private void SetCurrentIndex(int index)
    {
        mCurrentIndex = index;
        RaisePropertyChanged(nameof(CurrentView));
        RaiseNavigationChanged();
    }

    private void OnNavigationManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaiseNavigationChanged();
    }

    private void RaiseNavigationChanged()
    {
        RaisePropertyChanged(nameof(NavBackCanExecute));
        RaisePropertyChanged(nameof(NavForwardCanExecute));
        CommandManager.InvalidateRequerySuggested();
    }
}
