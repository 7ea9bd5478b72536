using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

/// <summary>
/// Adds and selects the tabs of a designer with tabs (a container designer); its view model registers
/// itself as this service in the design component's service container.
/// </summary>
public interface IDesignerTabController
{
    void AddDesignerTab<T>() where T : BaseDesignerTab;

    void SelectTab<T>() where T : BaseDesignerTab;

    bool IsTabSelected<T>() where T : BaseDesignerTab;
}
