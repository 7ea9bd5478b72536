/*
 * Hand-off object between the review-tasks workflow and capability. The workflow blocks in
 * WaitForCompletion while the capability fills AcceptedTasks or IsCanceled and then calls Complete
 * to release it. A task result and a sync event are required at construction, and missing project
 * components become an empty list.
 */
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Capabilities.Automate;
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.UI.TasksHubUI
{
    /// <summary>Carries UI state and accepted tasks between the review-tasks capability and its workflow.</summary>
    /// <remarks>
    /// Owns the request/response sync event. The producer supplies and completes it; the
    /// consumer waits on it and reads the captured answers.
    /// </remarks>
    public class ReviewTasksData
    {
        /// <summary>
        /// The only coordination between the two sides; the properties have no locking of their
        /// own, so the reader depends on the writes happening before Complete.
        /// </summary>
        private readonly ISyncEvent mCompletionEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReviewTasksData"/> class.
        /// </summary>
        /// <param name="taskResult">The task generation result.</param>
        /// <param name="projectComponents">The project components.</param>
        /// <param name="completionEvent">The request/response sync event.</param>
        public ReviewTasksData(ComponentTaskResult taskResult, IReadOnlyList<ProjectComponent> projectComponents, ISyncEvent completionEvent)
        {
            if (taskResult == null)
            {
                throw new ArgumentNullException(nameof(taskResult));
            }

            if (completionEvent == null)
            {
                throw new ArgumentNullException(nameof(completionEvent));
            }

            TaskResult = taskResult;
            // A null list becomes empty so consumers can enumerate it without checking for null.
            ProjectComponents = projectComponents ?? new List<ProjectComponent>();
            mCompletionEvent = completionEvent;
        }

        /// <summary>Gets the task generation result.</summary>
        public ComponentTaskResult TaskResult { get; }

        /// <summary>Gets or sets the accepted tasks.</summary>
        public List<ComponentTask> AcceptedTasks { get; set; }

        /// <summary>Gets the normalized goal summary generated with the tasks, if available.</summary>
        public string GoalSummary
        {
            get
            {
                // TaskResult cannot be null after construction, so this returns null only when the
                // result has no goal summary.
                return TaskResult?.GoalSummary;
            }
        }

        /// <summary>Gets or sets a value indicating whether the user canceled.</summary>
        public bool IsCanceled { get; set; }

        /// <summary>Gets the project components available for task classification.</summary>
        public IReadOnlyList<ProjectComponent> ProjectComponents { get; }

        /// <summary>Blocks the workflow thread until the capability responds.</summary>
        public void WaitForCompletion()
        {
            // There is no timeout here, so if Complete is never called the waiting thread stays
            // blocked.
            mCompletionEvent.Wait();
        }

        /// <summary>Called by the capability to signal the workflow that it can resume.</summary>
        public void Complete()
        {
            // AcceptedTasks or IsCanceled should be set before this call, because the released
            // workflow reads them right away.
            mCompletionEvent.Set();
        }
    }
}
