/*
 * Top-level common settings holding only the manifest section, null unless set.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class CommonConfigSettings
    {
        public ManifestSettings Manifest { get; set; }
    }
}
