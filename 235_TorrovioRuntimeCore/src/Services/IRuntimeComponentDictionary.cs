/*
 * Component dictionary service with a settable switch for dynamic start.
 */
using Torrovio.Core.ComponentServices;

namespace Torrovio.Runtime.Core.Services
{
    public interface IRuntimeComponentDictionary : IComponentDictionaryService
    {
        bool DynamicStartEnabled { get; set; }
    }
}
