/*
 * Decides, per component, whether the loader service logs an error.
 */
using System.ComponentModel;

namespace Torrovio.ObjectExplorer.Services;

public interface IObjectExplorerLoaderServiceLogger
{
    bool ShouldLogError(IComponent component);
}
