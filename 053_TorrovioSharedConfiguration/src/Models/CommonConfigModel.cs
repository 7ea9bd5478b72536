/*
 * Root object the common config file is deserialized into.
 */
namespace Torrovio.Shared.Configuration.Models
{
    public class CommonConfigModel
    {
        public ManifestModel? Manifest { get; set; }
    }
}
