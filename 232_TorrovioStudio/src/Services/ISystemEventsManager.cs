namespace Torrovio.Studio.Services
{
  /// <summary>
  /// Manage communication with the remote session manager. Methods are to be called by RemoteSession (the remote session enspapsulation).
  /// </summary>
  public interface ISystemEventsManager
  {
    /// <summary>
    /// Initialize subscription to windows system events
    /// </summary>
    void Initialize();
    
    /// <summary>
    /// To be called by the RemoteSession encapsulation class.
    /// </summary>
    void RemoteSessionConnected();

    /// <summary>
    /// To be called by the RemoteSession encapsulation class.
    /// </summary>
    void RemoteSessionDisconnected();
  }
}
