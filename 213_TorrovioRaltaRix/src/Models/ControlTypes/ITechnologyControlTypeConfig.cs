/*
 * A configuration contract pairing a technology name and version with its list of control type
 * mappings, all of them settable.
 */
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Models.ControlTypes
{
    public interface ITechnologyControlTypeConfig
    {
        string Version { get; set; }
        string Technology { get; set; }
        List<ControlTypeMapping> ControlTypeMappings { get; set; }
    }
}
