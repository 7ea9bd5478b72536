/*
 * Declares one string lookup keyed by a design component; the signature gives callers a name and
 * no error channel.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IDesignComponentApplicationInfoService
{
    /// <summary>
    /// Return the name of the FileType that <paramref name="designComponent"/> is managing.
    /// For example DomainModel, Automation, Asset, etc.
    /// </summary>
    string GetDesignComponentApplicationName(IDesignComponent designComponent);
}
