/*
 * Declares checks on moving a design component out of or into a container. Each returns a bool and
 * gives the reason through an out error message.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

/// <summary>
/// The target container is passed as a string, while the component being moved is passed as a
/// ComponentIdentity, so callers must supply the container id in text form.
/// </summary>
public interface IContainerChangeValidator
{
    /// <summary>
    /// Checks to see if the component identified by <paramref name="designCompId"/>
    /// can be moved out of its container. If successful, it 'offers' to move all dependencies for that 
    /// component out as well and a message will be displayed to the user on the offer.
    /// If not successful, a message detailing the reason will be written
    /// to the <paramref name="errorMessage"/>
    /// </summary>
    bool CanMoveOutOfContainer(ComponentIdentity designCompId, out string errorMessage);

    /// <summary>
    /// Checks to see if the component identified by <paramref name="designCompId"/>
    /// can be moved into the container ID in <paramref name="targetContainerId"/>.
    /// </summary>
    bool CanMoveIntoContainer(ComponentIdentity designCompId, string targetContainerId, out string errorMessage);
}
