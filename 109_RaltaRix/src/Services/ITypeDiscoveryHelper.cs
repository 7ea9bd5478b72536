/*
 * Finds project types that match the given base types. The project can be given as an IProject, a
 * project Guid or a reference solution item.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Solution;

namespace RaltaRix.Services
{
    public interface ITypeDiscoveryHelper
    {
        /// <summary>
        /// By default only public types are returned and all project references are included; pass
        /// false to narrow either.
        /// </summary>
        ICollection<Type> GetProjectTypes(IProject project, IEnumerable<Type> baseTypes, bool publicOnly = true, bool allProjectReferences = true);
        ICollection<Type> GetProjectTypes(Guid projectGuid, IEnumerable<Type> baseTypes, bool publicOnly = true, bool allProjectReferences = true);
        ICollection<Type> GetProjectTypes(IReferenceSolutionItem referenceItem, IEnumerable<Type> baseTypes, bool publicOnly = true, bool allProjectReferences = true);
    }
}
