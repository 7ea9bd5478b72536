/*
 * Holds message definitions keyed by code; the default dictionary matches codes ignoring letter
 * case.
 */
using Torrovio.Core.Models;
using System;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.MessageManifest
{
    public class MessageManifest
    {
        public IDictionary<string, MessageDefinition> MessageDefinitions { get; set; } = new Dictionary<string, MessageDefinition>(StringComparer.OrdinalIgnoreCase);
    }
}
