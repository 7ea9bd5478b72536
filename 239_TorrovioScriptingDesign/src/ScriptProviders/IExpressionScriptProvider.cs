using Torrovio.Design.Services;

namespace Torrovio.Scripting.Design.ScriptProviders
{
    /// <summary>
    /// Provides the scripts of expression components.
    /// </summary>
    public interface IExpressionScriptProvider : IScriptProvider
    {
    }
}
