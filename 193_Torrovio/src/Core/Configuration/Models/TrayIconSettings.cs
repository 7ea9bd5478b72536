/*
 * Holds tray icon visibility, hot key and file name as strings.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class TrayIconSettings
    {
        public string ShowTrayIcon { get; set; }
        public string HotKey { get; set; }
        public string FileName { get; set; }
    }
}
