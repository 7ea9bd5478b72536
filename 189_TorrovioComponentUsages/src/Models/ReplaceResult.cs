/*
 * Reports whether the usage held by one host was replaced.
 */
using RaltaRix.Design;

namespace Torrovio.Component.Usages.Models
{
    public class ReplaceResult
    {
        public bool IsSuccessful { get; set; }
        public ComponentIdentity ConnectableHostId { get; set; }
    }
}
