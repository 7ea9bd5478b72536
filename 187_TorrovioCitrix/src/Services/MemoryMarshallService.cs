/*
 * Reads a null-terminated UTF-16 string from an HGlobal block and then frees the block, so the
 * caller must not use or free the handle afterwards.
 */
using System.Runtime.InteropServices;
using Torrovio.RaltaRix;

namespace Torrovio.Citrix.Services;

[Service(typeof(IMemoryMarshallService), ServiceType.SingletonOwned, SupportedContainers.All)]
public class MemoryMarshallService : IMemoryMarshallService
{
    public string? MarshalMemory(nint handle)
    {
        var value = Marshal.PtrToStringUni(handle);

        Marshal.FreeHGlobal(handle);

        return value;
    }
}
