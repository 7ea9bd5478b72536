using Torrovio.Design.Services;
using Torrovio.Scripting.Design.ScriptProviders;
using System.Collections.Generic;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Manager managing script providers.
    /// </summary>
    public interface IScriptProviderManager
    {
        /// <summary>
        /// Add script provider.
        /// </summary>
        /// <param name="provider">The script provider</param>
        void AddProvider(IScriptProvider provider);

        /// <summary>
        ///  Add pre-compiled script provider.
        /// </summary>
        /// <param name="provider">The pre-compiled script provider.</param>
        void AddPreCompiledProvider(IPreCompiledScriptProvider provider);

        /// <summary>
        /// Get providers.
        /// </summary>
        /// <returns>All script providers.</returns>
        IEnumerable<IScriptProvider> GetProviders();

        /// <summary>
        /// Get provider using script identifier.
        /// </summary>
        /// <param name="scriptId">The script identifier.</param>
        /// <returns>The script provider.</returns>
        IScriptProvider GetProvider(string scriptId);

        /// <summary>
        /// Get pre-compiled provider using script identifier.
        /// </summary>
        /// <param name="scriptId">The script identifier.</param>
        /// <returns>The script provider.</returns>
        IPreCompiledScriptProvider GetPreCompiledProvider(string scriptId);

        /// <summary>
        /// Get pre-compiled provider using container identifier.
        /// </summary>
        /// <param name="containerId">The container identifier.</param>
        /// <returns>The pre-compiled script provider.</returns>
        IPreCompiledScriptProvider GetPreCompiledProviderForContainer(string containerId);

        /// <summary>
        /// Get pre-compiled providers.
        /// </summary>
        /// <returns>All pre-compiled script providers.</returns>
        IEnumerable<IPreCompiledScriptProvider> GetPreCompiledProviders();

        /// <summary>
        /// Get provider using script identifier.
        /// </summary>
        /// <param name="scriptId">The script identifier.</param>
        /// <param name="throwsError">In case of a failure is an error thrown?</param>
        /// <returns>The provider.</returns>
        IScriptProvider GetProvider(string scriptId, bool throwsError);

        /// <summary>
        /// Get provider using script file.
        /// </summary>
        /// <param name="scriptFile">The script file.</param>
        /// <returns>The provider.</returns>
        IScriptProvider GetProviderForFile(string scriptFile);

        /// <summary>
        /// Get provider using script file.
        /// </summary>
        /// <param name="scriptFile">The script file.</param>
        /// <param name="throwsError">In case of a failure is an error thrown?</param>
        /// <returns>The provider.</returns>
        IScriptProvider GetProviderForFile(string scriptFile, bool throwsError);
    }
}
