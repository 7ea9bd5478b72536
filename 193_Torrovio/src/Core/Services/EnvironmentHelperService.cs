using System;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Facts about the process the product runs in.
    /// </summary>
    public interface IEnvironmentHelperService
    {
        bool Is64BitProcess();
    }

    /// <summary>
    /// Implementation of <see cref="IEnvironmentHelperService"/>.
    /// </summary>
    [Service(typeof(IEnvironmentHelperService))]
    public class EnvironmentHelperService : IEnvironmentHelperService
    {
        /// <inheritdoc/>
        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }
    }
}
