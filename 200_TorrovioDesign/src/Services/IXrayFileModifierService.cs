/*
 * Three void UpdateXrayChecksum overloads that take the same identity arguments as
 * IXrayChecksumService but no contents string.
 */
using RaltaRix.Design;

using System;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines a factory contract to facilitate the modification of xray files.
    /// </summary>
    public interface IXrayFileModifierService
    {
        void UpdateXrayChecksum(ComponentIdentity compId);
        void UpdateXrayChecksum(ComponentIdentity oldCompId, ComponentIdentity newCompId);
        /// <summary>
        /// Extends the path-based form with projectPath and an xrayId string.
        /// </summary>
        void UpdateXrayChecksum(string projectPath, String path, ComponentIdentity compId, String xrayId); 

    }
}
