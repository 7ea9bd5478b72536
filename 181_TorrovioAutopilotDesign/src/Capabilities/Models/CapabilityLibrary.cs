/*
 * Holds capability profiles keyed by a string name.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Capabilities.Models
{
    public class CapabilityLibrary
    {
        public Dictionary<string, CapabilityProfile> Capabilities { get; } = new();
    }
}
