/*
 * Declares requests to clear the toolbox and object explorer searches for a design component, each
 * paired with an event that carries a string.
 */
using System;

namespace Torrovio.Design.Services;

public interface ISearchTextClearService
{
    event EventHandler<string> ToolboxSearchClearing;
    event EventHandler<string> ObjectExplorerSearchClearing;

    void ClearToolboxSearch(string designComponentId);
    void ClearObjectExplorerSearch(string designComponentId);
}
