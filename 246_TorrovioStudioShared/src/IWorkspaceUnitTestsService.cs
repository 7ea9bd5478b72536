namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Opens the unit tests of the workspace.
    /// </summary>
    public interface IWorkspaceUnitTestsService
    {
        void OpenUnitTests();
    }
}
