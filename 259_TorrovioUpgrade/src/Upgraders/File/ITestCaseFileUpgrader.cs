namespace Torrovio.Upgrade.Upgraders.File
{
    /// <summary>
    /// Upgrades the test case files of a project.
    /// </summary>
    public interface ITestCaseFileUpgrader : IFileUpgrader
    {
    }
}
