using System;
using System.IO;
using System.Reflection;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Reads the product information from the program that runs (the entry assembly), or from this library
    /// where no program is known (a host that loads it).
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    [Torrovio.RaltaRix.Service(typeof(IApplicationInformation), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Runtime)] // the runtime's container (the Qpdf loader) takes it too
    public class ApplicationInformation : IApplicationInformation
    {
        public ApplicationInformation()
            : this(Assembly.GetEntryAssembly() ?? typeof(ApplicationInformation).Assembly)
        {
        }

        public ApplicationInformation(Assembly assembly)
        {
            ProductName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
            ProductVersion = assembly.GetName().Version;
            ApplicationPath = Path.GetDirectoryName(assembly.Location);
        }

        public string ProductName { get; }

        public Version ProductVersion { get; }

        public string ApplicationPath { get; }
    }
}
