/*
 * Settings model holding one entry per id, each recording the latest version processed for it.
 * Entries starts as an empty list rather than null.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.ExpressTranslators.Design
{
    public class ExpressTranslatorSettings
    {
        public List<ExpressTranslatorSettingsEntry> Entries { get; set; } = new List<ExpressTranslatorSettingsEntry>();
    }

    public class ExpressTranslatorSettingsEntry
    {
        public string Id { get; set; }

        public System.Version LatestVersionProcessed { get; set; }
    }
}
