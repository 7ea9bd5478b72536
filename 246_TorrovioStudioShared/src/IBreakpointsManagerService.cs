namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Acts on all breakpoints of the workspace at once.
    /// </summary>
    public interface IBreakpointsManagerService
    {
        void EnableAllBreakpoints();

        void DisableAllBreakpoints();

        void RemoveAllBreakpoints();
    }
}
