/*
 * Contract for loading an assembly by name, by absolute file path or from a byte image, each
 * returning an IAssembly wrapper.
 */
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.AssemblyServices
{
    public interface IAssemblyLoaderService
    {
        IAssembly LoadByName(string assemblyString);

        bool TryLoadByName(string assemblyString, out IAssembly assembly);

        IAssembly LoadFile(string assemblyFile);

        IAssembly LoadBytes(byte[] data);
    }
}
