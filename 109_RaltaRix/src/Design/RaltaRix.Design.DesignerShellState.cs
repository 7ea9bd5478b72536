/*
 * Designer shell states, starting from Default (0), then designing, running, debugging, starting,
 * exiting and logged out.
 */
namespace RaltaRix.Design;

public enum DesignerShellState
{
    Default = 0,
    Designing,
    Running,
    Debugging,
    Starting,
    Exiting,
    LoggedOut
}
