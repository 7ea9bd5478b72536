/*
 * Takes the connector name as settable input and exposes the created connector's identity as
 * read-only.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.AddExcelConnector;

public interface IAddExcelConnectorCapability : ICapability, ICancelableAction
{
    string ConnectorName
    {
        get; set;
    }

    ComponentIdentity CreatedConnectorId
    {
        get;
    }
}
