/*
 * One diagnostic task with an untyped result, a settable status, a status icon and description for
 * display, and start and cancel operations.
 */
using System.Threading;
using Torrovio.Diagnostics.Common;
using System.Windows.Media;
using Torrovio.Diagnostics.ProcessService.Helpers;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
    public interface IDiagnosticTask
    {
        object Result { get;}
        TaskStatus Status { get; set; }
        DrawingImage StatusIcon { get; }
        string Description { get;}
        /// <summary>
        /// Receives a CancellationToken, while CancelTask is a separate stop call with no token.
        /// </summary>
        void StartTask(CancellationToken cancelToken);
        void CancelTask();      
    }
}
