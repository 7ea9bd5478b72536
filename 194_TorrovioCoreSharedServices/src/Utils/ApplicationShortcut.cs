namespace Torrovio.Core.Shared.Utils
{
    /// <summary>
    /// The folders, files and programs the studio's menu opens.
    /// </summary>
    public enum ApplicationShortcut
    {
        AppData,
        ProgramData,
        LogsFolder,
        RobotManagerLogFile,
        StudioLogFile,
        RuntimeConfigFile,
        StudioConfigFile,
        CommonConfigFile,
        CredentialConfigFile,
        RobotManager,
        RobotSDKWindowsBrowser,
        Marketplace
    }
}
