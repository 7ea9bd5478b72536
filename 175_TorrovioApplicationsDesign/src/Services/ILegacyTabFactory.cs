/*
 * Contract that creates a legacy adapter designer control tab from a tab type.
 */
using RaltaRix.Adapters.Design;

namespace Torrovio.Applications.Design.Services
{
    public interface ILegacyTabFactory
    {
        IAdapterDesignerControlTab CreateTab(Type tabType);
    }
}
