/*
 * Holds Start My Day options: the local-app and path-column flags and a file location.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class StartMyDaySettings
    {
        public string AllowLocalApplications { get; set; }
        public string ShowPathColumn { get; set; }
        public string FileLocation { get; set; }
    }
}
