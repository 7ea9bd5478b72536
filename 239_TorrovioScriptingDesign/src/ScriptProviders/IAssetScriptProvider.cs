namespace Torrovio.Scripting.Design.ScriptProviders
{
    /// <summary>
    /// Provides the pre-compiled scripts that assets carry as script assemblies.
    /// </summary>
    public interface IAssetScriptProvider : IPreCompiledScriptProvider
    {
    }
}
