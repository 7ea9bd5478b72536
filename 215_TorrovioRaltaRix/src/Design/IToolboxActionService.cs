/*
 * Runs a toolbox action of the given type for an automation at a document point, returning an
 * untyped result.
 */
using RaltaRix.Design;
using System.Drawing;

namespace Torrovio.RaltaRix.Design;

public interface IToolboxActionService
{
    object ExecuteToolboxAction(ComponentIdentity automatorId,
                                ToolboxActionType actionType,
                                PointF docPoint);
}
