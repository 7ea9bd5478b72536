namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Shows the UI connectors' windows (the native control explorer).
    /// </summary>
    public interface IUIConnectorsViewService
    {
        void ShowNativeControlExplorer();
    }
}
