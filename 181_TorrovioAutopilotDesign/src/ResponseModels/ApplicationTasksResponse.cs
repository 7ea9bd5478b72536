/*
 * Carries the goal summary and the tasks of a task breakdown reply; the task list starts empty.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
    public class ApplicationTasksResponse
    {
        public string GoalSummary { get; set; }
        public List<ApplicationTask> ApplicationTasks { get; set; } = new List<ApplicationTask>();
    }
}
