/*
 * Bundles a diagnostic task with the Task running it and its cancellation source.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	class TaskInfo
	{
		public IDiagnosticTask DiagnosticTask { get; set; }
		public Task RunTask { get; set; }
		public CancellationTokenSource CancelToken { get; set; }
		public TaskInfo()
		{
		}
	}
}
