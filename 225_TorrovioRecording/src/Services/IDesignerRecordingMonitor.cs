namespace Torrovio.Recording.Services
{
  /// <summary>
  /// Monitors recording events originating from Studio (the service DesignerRecordingMonitor registers under).
  /// </summary>
  public interface IDesignerRecordingMonitor
  {
  }
}
