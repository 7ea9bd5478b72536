/*
 * Exposes a task's Result as a List of strings by a direct cast, turning a result of the wrong
 * type into an ApplicationException that names the task's type.
 */
using System;
using System.Collections.Generic;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.ProcessService.Tasks;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;


namespace Torrovio.Diagnostics.ProcessService.Services
{

    /// <summary>
    /// Service that reads the results of tasks
    /// </summary>
    [Service(typeof(ITaskResultService))]
    public class TaskResultService : ITaskResultService
    {
        private const string CLASS_NAME = "TaskResultService";

        public TaskResultService()
        {

        }

        /// <summary>
        /// Returns the task results as a list of strings
        /// </summary>
        /// <param name="task">Task to check</param>
        /// <exception cref="ApplicationException"></exception>
        public List<string> TaskResults(IDiagnosticTask task)
        {
            try
            {
                // A null Result casts to null without throwing, so callers can receive null; only
                // a non-null object of another type fails the cast.
                return (List<string>)task.Result;
            }
            catch (InvalidCastException ex)
            {
                throw new ApplicationException($"TaskResultService: {task.GetType().Name} Result must be a list of strings", ex);
            }

        }
    }
}
