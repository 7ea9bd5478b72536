using Torrovio.Design.Services;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    /// <summary>
    /// Provides the scripts generated from the schemas of json parser components.
    /// </summary>
    public interface IJsonScriptProvider : IScriptProvider
    {
    }
}
