/*
 * Declares retrieval of a script object by its script id.
 */
namespace Torrovio.RaltaRix.Services
{
    public interface IScriptDictionaryService
    {
        object GetScript(string scriptId);
    }
}
