namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// A view that steps through pages (<see cref="IDiagnosticsView"/>) one after the other.
/// </summary>
public interface INavigationView : IDiagnosticsView
{
    /// <summary>
    /// Moves forward to the page of the given name.
    /// </summary>
    /// <param name="viewName">Name of the page.</param>
    void NavigateView(string viewName);
}
