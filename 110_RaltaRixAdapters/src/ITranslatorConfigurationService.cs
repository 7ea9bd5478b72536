/*
 * Searches translator data by type string within one factory.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    public interface ITranslatorConfigurationService
    {
        IList<ITranslatorData> SearchTranslators(string type, ITargetFactory factory);
    }
}
