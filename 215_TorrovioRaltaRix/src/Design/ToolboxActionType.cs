/*
 * Names the actions passed to IToolboxActionService.ExecuteToolboxAction; the first nine match the
 * IAutomationToolboxBridge methods.
 */
namespace Torrovio.RaltaRix.Design;

public enum ToolboxActionType
{
    AddConstructor,
    AddLabel,
    AddJumpToNewLabel,
    AddEntryPoint,
    AddExitPoint,
    AddNewSubAutomation,
    AddComment,
    AddToDo,
    AddPlaceholder,
    // the toolbox's action items name these
    ClassView,
    Ping,
    StaticMember,
    UserComponent
}
