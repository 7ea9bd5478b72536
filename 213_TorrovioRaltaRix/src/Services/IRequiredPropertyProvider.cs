/*
 * Declares a provider that lists invalid properties as InvalidPropertyInfo items.
 */
using Torrovio.RaltaRix.Models;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Services
{
    public interface IRequiredPropertyProvider
    {
        IEnumerable<InvalidPropertyInfo> GetInvalidProperties();
    }
}
