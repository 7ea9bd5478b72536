/*
 * Read-only display row for one attribute's name, weight and value, shown by name through
 * ToString.
 */
using System.ComponentModel;

namespace Torrovio.Xray
{
    [ReadOnly(true)]
    public class AttributeDisplay
    {
        public string AttributeName { get; set; }
        public int Weight { get; set; }
        public string Value { get; set; }
        public override string ToString() { return AttributeName; }
    }
}
