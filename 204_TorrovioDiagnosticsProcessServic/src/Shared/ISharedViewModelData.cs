/*
 * Shared view-model state layered on navigation: an observable collection of dump task processes,
 * an output directory and a dump mode.
 */
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.ProcessService.Helpers;
using System.Collections.ObjectModel;
using Torrovio.Diagnostics.ProcessService.Tasks;

namespace Torrovio.Diagnostics.ProcessService.Shared
{
    public interface ISharedViewModelData : INavigationViewManager
    {
        /// <summary>
        /// Get-only, so the collection cannot be replaced through this interface; AddProcess and
        /// RemoveProcess are the declared ways to change its contents.
        /// </summary>
        ObservableCollection<DumpTaskProcess> DumpTaskProcesses { get;}
        string OutputDirectory { get; set; }
        DumpMode DumpMode {get;set;}
        void AddProcess(DumpTaskProcess dumpTaskProcess);
        void RemoveProcess(DumpTaskProcess dumpTaskProcess);
    }

}
