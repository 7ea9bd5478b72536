/*
 * Creates Violation objects from a violation code and a component id. Overloads add a part id to
 * point at one block, a description, or a path.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalysis.Services;

namespace Torrovio.ProjectAnalysis.Services
{
    public interface IViolationFactory
    {
        Violation CreateViolation(
            string code,
            ComponentIdentity compId);

        Violation CreateViolation(
            string code,
            ComponentIdentity compId,
            string description);

        Violation CreateViolation(
            string code,
            ComponentIdentity compId,
            int partId);

        Violation CreateViolation(
            string code,
            ComponentIdentity compId,
            int partId,
            string description);

        /// <summary>
        /// The only overload that takes a path, given ahead of the component id, and it has no part
        /// id.
        /// </summary>
        Violation CreateViolation(
            string code,
            string path,
            ComponentIdentity compId,
            string description);
    }
}
