/*
 * Data record for one automation: its component identity, name, RASL text, summary and an
 * orchestration flag.
 */
using RaltaRix.Design;

namespace Torrovio.RASL.Design.Recording.Models
{
    public class AutomationModel
    {
        public ComponentIdentity Id { get; set; }

        public string Name { get; set; }

        public string RASL { get; set; }

        public string Summary { get; set; }

        public bool IsOrchestration { get; set; }
    }
}
