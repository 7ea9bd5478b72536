using Torrovio.Core.Configuration.Models;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Copies one section of the runtime config settings into the runtime config model.
    /// </summary>
    public interface IRuntimeConfigProcessor
    {
        void Load(RuntimeConfigModel model, RuntimeConfigSettings settings);
    }
}
