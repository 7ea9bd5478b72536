/*
 * Declares a dialog-driven pick of a file of one KnownFileType for a design component. One bool
 * covers both the pick and the add, so false does not say which step failed.
 */
using RaltaRix.Design;
using Torrovio.Core;

namespace Torrovio.Design.Services;

public interface IDesignComponentSelectionService
{
    /// <summary>
    /// Opens a file selection dialog to let the user select a design component file of the given type.
    /// </summary>
    /// <returns>"True" if the dependency was successfully added, "false" if it failed on the open or add.</returns>
    bool ShowSelectionDialog(IDesignComponent designComponent, KnownFileType type);
}
