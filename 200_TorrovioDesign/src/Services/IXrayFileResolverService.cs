/*
 * Contract that returns xray file name sequences by component identity or by path, reads a
 * modified date for a component, and answers web versus non-web checks on a list of names.
 */
using RaltaRix.Design;

using System;
using System.Collections.Generic;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Defines a contract for the use of the <see cref="XrayFileResolverService"/> instance.
    /// </summary>
    public interface IXrayFileResolverService
    {
        IEnumerable<String> GetXrayFiles(ComponentIdentity componentIdentity, bool isRunning);

        IEnumerable<String> GetXrayFiles(string path);
        /// <summary>
        /// webFiles defaults to null, so callers may omit it; as a bool? it has three states.
        /// </summary>
        IEnumerable<string> GetFilteredXrayFiles(ComponentIdentity componentIdentity, bool isRunning, bool? webFiles = null);

        String GetXrayDbModifiedDate(ComponentIdentity component);

        bool HasWebXrayFiles(IEnumerable<string> filenames);

        bool HasNonWebXrayFiles(IEnumerable<string> filenames);


    }
}
