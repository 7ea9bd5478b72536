/*
 * Chevron contract with two settable nullable brushes and a check flag; UpdateNow updates the
 * chevron on the UI thread.
 */
using System.Windows.Media;

namespace Torrovio.Diagnostics.Common.UI.Navigation;

/// <summary>
/// Represents a chevron UI element that visually highlights or indicates hover state.
/// </summary>
public interface IChevron
{
    Brush? Background { get; set; }
    Brush? Foreground { get; set; }
    bool ShowCheck { get; set; }

    /// <summary>
    /// Updates the chevron on the UI thread.
    /// </summary>
    void UpdateNow();
}
