/*
 * Holds message definitions keyed by name without regard to case, so "Save" and "save" share one
 * entry. A dictionary assigned through the setter keeps its own comparer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torrovio.Core.Models;

namespace Torrovio.Design.Models
{
    [DebuggerDisplay("Count = {MessageDefinitions.Count}")]
    public class MessageManifestModel
    {
        public IDictionary<string, MessageDefinition> MessageDefinitions { get; set; } =
            new Dictionary<string, MessageDefinition>(StringComparer.OrdinalIgnoreCase);
    }
}
