/*
 * Loads and saves an ICustomSerialization object under a given name.
 */
using RaltaRix.Serialization;

namespace RaltaRix.Services
{
    public interface IProjectUserSettingsService
    {
        void Load(string name, ICustomSerialization obj);
        void Save(string name, ICustomSerialization obj);
    }
}
