using System;

namespace RaltaRix.Solution
{
	/// <summary>
	/// Provides the task the user navigates to and the services to navigate with.
	/// </summary>
	public class TaskListNavigationEventArgs : EventArgs
	{
		/// <summary>
		/// Initialize a new instance of <see cref="TaskListNavigationEventArgs"/>.
		/// </summary>
		/// <param name="task">The task navigated to.</param>
		/// <param name="serviceProvider">The services of the host that navigates.</param>
		public TaskListNavigationEventArgs(TaskBase task, IServiceProvider serviceProvider)
		{
			Task = task;
			ServiceProvider = serviceProvider;
		}

		/// <summary>
		/// The task navigated to.
		/// </summary>
		public TaskBase Task { get; private set; }
		/// <summary>
		/// The services of the host that navigates.
		/// </summary>
		public IServiceProvider ServiceProvider { get; private set; }
	}
}
