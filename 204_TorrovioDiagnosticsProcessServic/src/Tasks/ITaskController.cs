/*
 * Task controller contract: a completion event carrying TaskCompletedEventArgs, and an initial
 * task count that callers can read and set.
 */
using System.Windows.Threading;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.ProcessService.Shared;
using System;
using System.Windows.Controls;
using Torrovio.Diagnostics.Common;


namespace Torrovio.Diagnostics.ProcessService.Tasks
{
    public interface ITaskController
    {
        event EventHandler<TaskCompletedEventArgs> TaskCompleted;
        int InitialTaskCount {get;set;}
    }

}
