namespace Torrovio.Core.Services
{
    /// <summary>
    /// Decides which assemblies may hold the product's services.
    /// </summary>
    public interface IAssemblyQualificationService
    {
        bool IsValidServiceAssembly(string assemblyName);
    }
}
