/*
 * Declares per-component name lookups for redirected and fabricated property names and redirected
 * event names, plus a delete check with a message.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.Design.Services;

public interface IScopedMemberNameLoaderService
{
    bool CanDeleteComponent(IComponent component, out string message);
    IEnumerable<string> GetRedirectedPropertyNames(IComponent component);
    IEnumerable<string> GetFabricatedPropertyNames(IComponent component);
    IEnumerable<string> GetRedirectedEventNames(IComponent component);
}
