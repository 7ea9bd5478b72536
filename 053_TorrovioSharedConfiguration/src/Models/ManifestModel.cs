/*
 * Manifest section holding the raw configuration location text.
 */
namespace Torrovio.Shared.Configuration.Models
{
    public class ManifestModel
    {
        public string? ConfigurationLocation { get; set; }
    }
}
