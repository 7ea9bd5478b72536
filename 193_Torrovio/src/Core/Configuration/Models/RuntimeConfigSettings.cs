/*
 * Root of the runtime settings; Configuration starts as an empty instance.
 */
namespace Torrovio.Core.Configuration.Models
{
    public class RuntimeConfigSettings
    {
        public RuntimeConfigurationSettings Configuration { get; set; } = new RuntimeConfigurationSettings();
    }
}
