/*
 * Reads a string from the memory a handle points to.
 */
using System;

namespace Torrovio.Citrix.Services
{
    public interface IMemoryMarshallService
    {
        string MarshalMemory(IntPtr handle);
    }
}
