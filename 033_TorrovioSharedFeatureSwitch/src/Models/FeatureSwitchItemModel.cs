/*
 * One feature entry. Enabled starts as true, so an entry that never sets it counts as enabled.
 */
using System.Diagnostics;

namespace Torrovio.Shared.FeatureSwitch.Models
{
    [DebuggerDisplay("{Name,nq}, {Status}")]
    public class FeatureSwitchItemModel
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
    }
}
