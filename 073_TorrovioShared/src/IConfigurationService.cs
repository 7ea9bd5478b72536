/*
 * Contract for saving a configuration object and loading one by type, optionally by name. Loads
 * report success as a bool, and some give the file path through an out parameter.
 */
namespace Torrovio.Shared
{
    public interface IConfigurationService
    {
        bool Save(object instance);
        bool Load<T>(out T instance);
        bool Load<T>(out string path, out T instance);
        bool Load<T>(string name, out T instance);
        bool Load<T>(string name, out string path, out T instance);
        string GetUserPath<T>();
        string GetUserPath();
        string GetBaseUserPath();
    }
}
