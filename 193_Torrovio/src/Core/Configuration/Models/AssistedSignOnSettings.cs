/*
 * Holds three sign-on settings, all kept as strings, including the dialog and password options.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class AssistedSignOnSettings
    {
        public string ShowDialogOnStart { get; set; }
        public string StorePassword { get; set; }
        public string FileLocation { get; set; }
    }
}
