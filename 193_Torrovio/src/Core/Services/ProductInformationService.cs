/*
 * Gives the expected location of the runtime executable: the folder holding the process's entry
 * assembly, joined with a fixed file name.
 */
namespace Torrovio.Core.Services
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Reflection;
    using RaltaRix;
    using RaltaRix.Services;

    /// <summary>
    /// Defines the Product information service.
    /// </summary>
    [Service(typeof(IProductInformationService), ServiceType.Local, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer)]
    public class ProductInformationService : IProductInformationService
    {
        private const string RUNTIME_EXE = "Torrovio.RobotRuntime.exe";

        #region OSBR IProductInformationService Members

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public string GetRuntimeApplicationPath()
        {
            var binFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // The path is only composed, never checked; for an entry assembly in folder F, the
            // result is F joined with the runtime file name, whether or not that file exists.
            return Path.Combine(binFolder, RUNTIME_EXE);
        }
        #endregion
    }
}
