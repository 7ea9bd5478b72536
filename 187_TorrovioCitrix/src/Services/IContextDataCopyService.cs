/*
 * Builds a CitrixContextData from the values of a Citrix context.
 */
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Services
{
    public interface IContextDataCopyService
    {
        CitrixContextData CopyContextValues(CitrixContext context);
    }
}
