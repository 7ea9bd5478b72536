namespace Torrovio.Studio.Debugging.Services
{
    /// <summary>
    /// Shows the breakpoints of the automation open in a designer on its links.
    /// </summary>
    public interface ILinkBreakpointController
    {
    }
}
