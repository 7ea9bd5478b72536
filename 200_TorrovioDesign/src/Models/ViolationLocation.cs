/*
 * Locates a violation by component identity and part id, which starts at -1.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Models
{
    public class ViolationLocation
    {
        public ComponentIdentity ComponentId { get; set; }
        public int PartId { get; set; } = -1;
    }
}
