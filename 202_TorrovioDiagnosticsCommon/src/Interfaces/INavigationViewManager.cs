using System.ComponentModel;

namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// Controls from outside a navigation view whether it can move back or forward; the view follows the changes.
/// </summary>
public interface INavigationViewManager : INotifyPropertyChanged
{
    /// <summary>
    /// Whether the view may move back.
    /// </summary>
    bool NavBackCanExecute { get; set; }

    /// <summary>
    /// Whether the view may move forward.
    /// </summary>
    bool NavForwardCanExecute { get; set; }
}
