/*
 * Adds each kind of special block to an automation at a point in document coordinates, returning
 * the created item as an untyped object.
 */
using System.Drawing;

namespace Torrovio.RaltaRix.Design;

public interface IAutomationToolboxBridge
{
    object AddConstructor(PointF docPoint);
    object AddEntryPoint(PointF docPoint);
    object AddExitPoint(PointF docPoint);
    object AddNewSubAutomation(PointF docPoint);
    object AddComment(PointF docPoint);
    object AddLabel(PointF docPoint);
    object AddJumpToNewLabel(PointF docPoint);
    object AddToDo(PointF docPoint);
    object AddPlaceholder(PointF docPoint);
}
