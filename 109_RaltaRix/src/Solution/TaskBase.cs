using System;
using RaltaRix.Design;

namespace RaltaRix.Solution
{
	/// <summary>
	/// Base class of the tasks shown in the task list: the project, category and solution item
	/// a task belongs to, the components that raised it, and the handler that navigates to it.
	/// </summary>
	public abstract class TaskBase
	{
		/// <summary>
		/// Initialize a new instance of <see cref="TaskBase"/>.
		/// </summary>
		/// <param name="project">The <see cref="IProject"/> with which the task is associated.</param>
		/// <param name="category">The <see cref="TaskListCategory"/> in which to create the task.</param>
		/// <param name="solutionItem">The <see cref="ISolutionItem"/> associated with this task.</param>
		/// <param name="dcId">The <see cref="ComponentIdentity"/> of the <see cref="IDesignComponent"/> with which this item is associated.</param>
		/// <param name="componentId">The <see cref="ComponentIdentity"/> of the sub-item that generated the item.</param>
		protected TaskBase(IProject project, TaskListCategory category, ISolutionItem solutionItem, ComponentIdentity dcId, ComponentIdentity componentId)
			: this(project, category, solutionItem, dcId, componentId, null)
		{
		}

		/// <summary>
		/// Initialize a new instance of <see cref="TaskBase"/> that navigates through <paramref name="navigator"/>.
		/// </summary>
		protected TaskBase(IProject project, TaskListCategory category, ISolutionItem solutionItem, ComponentIdentity dcId, ComponentIdentity componentId, TaskListNavigationEventHandler navigator)
		{
			Id = Guid.NewGuid();
			Project = project;
			Category = category;
			SolutionItem = solutionItem;
			DesignComponentId = dcId;
			ComponentId = componentId;
			Navigator = navigator;
		}

		/// <summary>
		/// The id under which the task is added to the task list.
		/// </summary>
		public Guid Id { get; private set; }
		/// <summary>
		/// The <see cref="IProject"/> with which the task is associated.
		/// </summary>
		public IProject Project { get; private set; }
		/// <summary>
		/// The <see cref="TaskListCategory"/> of the task.
		/// </summary>
		public TaskListCategory Category { get; private set; }
		/// <summary>
		/// The <see cref="ISolutionItem"/> associated with this task.
		/// </summary>
		public ISolutionItem SolutionItem { get; private set; }
		/// <summary>
		/// The <see cref="ComponentIdentity"/> of the design component with which this task is associated.
		/// </summary>
		public ComponentIdentity DesignComponentId { get; private set; }
		/// <summary>
		/// The <see cref="ComponentIdentity"/> of the sub-item that generated the task.
		/// </summary>
		public ComponentIdentity ComponentId { get; private set; }
		/// <summary>
		/// The handler called when the user navigates to the task; null when the task has none.
		/// </summary>
		public TaskListNavigationEventHandler Navigator { get; private set; }

		/// <summary>
		/// Navigates to the task through its <see cref="Navigator"/>.
		/// </summary>
		/// <returns>false when the task has no navigator.</returns>
		public bool Navigate(IServiceProvider serviceProvider)
		{
			if (Navigator == null)
				return false;

			Navigator(this, new TaskListNavigationEventArgs(this, serviceProvider));
			return true;
		}

		/// <summary>
		/// Two tasks are equal when they belong to the same project, category and solution item
		/// and were raised by the same components.
		/// </summary>
		public override bool Equals(object obj)
		{
			TaskBase task = obj as TaskBase;
			if (task == null)
				return false;

			return Equals(Project, task.Project) && Category == task.Category && Equals(SolutionItem, task.SolutionItem)
				&& Equals(DesignComponentId, task.DesignComponentId) && Equals(ComponentId, task.ComponentId);
		}

		/// <summary>
		/// Serves a hash function consistent with <see cref="Equals(object)"/>.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = Category.GetHashCode();
			if (DesignComponentId != null)
				hash = hash * 31 + DesignComponentId.GetHashCode();
			if (ComponentId != null)
				hash = hash * 31 + ComponentId.GetHashCode();
			return hash;
		}
	}
}
