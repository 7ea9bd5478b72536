namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// A named page of a diagnostics utility, such as a step of a wizard.
/// </summary>
public interface IDiagnosticsView : IView
{
    /// <summary>
    /// The name the page is shown and navigated by.
    /// </summary>
    string ViewName { get; }
}
