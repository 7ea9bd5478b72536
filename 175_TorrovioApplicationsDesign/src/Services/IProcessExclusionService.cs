using RaltaRix.Adapters.Windows;
using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// CanExcludeProcess answers for the same request and adapter pair that ExcludeProcess acts on.
    /// Query it first to enable or disable the exclude action.
    /// </summary>
    public interface IProcessExclusionService
    { 
        /// <summary>
        /// Exclude a process based on a wide array of settings in  <see cref="ProcessExclusionRequest"/>.
        /// </summary>
        /// <param name="request">Parameters/settings specifying how to perform the process exclusion</param>
        void ExcludeProcess(ProcessExclusionRequest request, IWindowsAdapter adapter);

        /// <summary>
        /// Determines if the process can be excluded based on a request object and adapter
        /// </summary>
        /// <param name="request"></param>
        /// <param name="windowsAdapter"></param>
        /// <returns></returns>
        bool CanExcludeProcess(ProcessExclusionRequest request, IWindowsAdapter windowsAdapter);
    }
}
