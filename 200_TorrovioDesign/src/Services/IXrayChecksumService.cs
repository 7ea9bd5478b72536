/*
 * Declares three String-returning UpdateChecksum overloads over file contents, each keyed by
 * ComponentIdentity.
 */
using RaltaRix.Design;

using System;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines a contract that provides checksum calculation operations for Xray files.
    /// </summary>
    public interface IXrayChecksumService
    {
        /// <summary>
        /// Takes both old and new component identities.
        /// </summary>
        String UpdateChecksum(String contents, ComponentIdentity oldCompId, ComponentIdentity newCompId);

        String UpdateChecksum(String contents, ComponentIdentity compId);

        /// <summary>
        /// Only overload that also takes a path string.
        /// </summary>
        String UpdateChecksum(String contents, String path, ComponentIdentity compId);
    }
}
