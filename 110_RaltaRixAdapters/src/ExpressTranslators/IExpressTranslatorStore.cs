/*
 * Queries stored translator entries: every entry that matches a type name and version, or one new
 * entry chosen by id and version.
 */
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTranslatorStore
    {
        IEnumerable<IExpressTranslatorEntry> GetMatchingEntries(string typeName, Version version);
        IExpressTranslatorEntry GetMatchingNewEntry(string id, Version version);
    }
}
