using System.Windows.Controls;

namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// Something shown through a user control.
/// </summary>
public interface IView
{
    /// <summary>
    /// The control that shows it.
    /// </summary>
    UserControl View { get; }
}
