/*
 * Single-use configuration holding a version that starts at 1.0.
 */
using Torrovio.Shared;

namespace Torrovio.Design.Models
{
    [Configuration("WhatsNewDialogConfig", ConfigurationLocation.Default, ConfigurationBehavior.SingleUse)]
    public class WhatsNewDialogModel
    {
        public System.Version WhatsNewVersion { get; set; } = new System.Version(1, 0);
    }
}
