/*
 * Data holders for a candidate element: its adapter and reference identifiers, name, type, control
 * and top-level container models, and technology. TextCandidateElementModel adds the name of the
 * element's container.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RASL.Design.Recording.Models;

namespace Torrovio.Autopilot.Design.Services
{
    public class CandidateElementModel
    {
        public ComponentIdentity AdapterId { get; set; }
        
        public int ElementReferenceId { get; set; }

        public string ElementName { get; set; }

        public string ElementType { get; set; }

        public ControlModel ControlModel { get; set; }

        public ControlModel TopLevelContainer { get; set; }

        public TechnologyType Technology { get; set; }
    }

    public class TextCandidateElementModel : CandidateElementModel
    {
        public string ElementContainerName { get; set; }
    }
}
