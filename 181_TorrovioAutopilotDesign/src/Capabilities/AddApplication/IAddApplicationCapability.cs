/*
 * Takes the application name as settable input and exposes the created adapter's identity as
 * read-only.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.AddApplication;

public interface IAddApplicationCapability : ICapability, ICancelableAction
{
    string ApplicationName
    {
        get; set;
    }

    ComponentIdentity CreatedAdapterId
    {
        get;
    }
}
