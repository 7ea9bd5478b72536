/*
 * Plain mutable settings for a desktop view: logo, accent color, view type, custom image, hide and
 * exit permissions, topmost flag and a UI read timeout.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class AgileDesktopSettings
    {
        public string LogoUrl { get; set; }
        public bool UserCanHide { get; set; }
        public bool UserCanExit { get; set; }
        public bool TopMost { get; set; }
        public int ReadUITimeout { get; set; }
        public string AccentColor { get; set; }
        public string ViewType { get; set; }
        public string CustomImagePath { get; set; }
    }
}
