using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Solution;

namespace RaltaRix.Design;

/// <summary>
///  Represents the interface for managing the error list for a host.
/// </summary>
public interface IComponentTaskService
{
    /// <summary>
    ///  Registers for the task added event.
    /// </summary>
    event ComponentTaskEventHandler TaskAdded;

    /// <summary>
    ///  Registers task removed event.
    /// </summary>
    event ComponentTaskEventHandler TaskRemoved;

    /// <summary>
    ///  Registers task transaction event.
    /// </summary>
    event ComponentTaskTransactionEventHandler TransactionCompleted;

    /// <summary>
    ///  Adds task to the task manager.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="dcId">The design component id.</param>
    /// <param name="compId">The component id.</param>
    /// <param name="message">The message.</param>
    /// <param name="topic">The task topic.</param>
    Guid AddTask(TaskListCategory category, ComponentIdentity dcId, ComponentIdentity compId, string message, ComponentTaskTopic topic);

    /// <summary>
    ///  Adds task to the task manager.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="dcId">The design component id.</param>
    /// <param name="compId">The component id.</param>
    /// <param name="message">The message.</param>
    /// <param name="topic">The task topic.</param>
    /// <param name="navigator">The navigator.</param>
    Guid AddTask(TaskListCategory category, ComponentIdentity dcId, ComponentIdentity compId, string message, ComponentTaskTopic topic, TaskListNavigationEventHandler navigator);

    /// <summary>
    ///  Adds task to the task manager.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="project">The project.</param>
    /// <param name="dcId">The design component id.</param>
    /// <param name="compId">The component id.</param>
    /// <param name="message">The message.</param>
    /// <param name="topic">The task topic.</param>
    Guid AddTask(TaskListCategory category, IProject project, ComponentIdentity dcId, ComponentIdentity compId, string message, ComponentTaskTopic topic);

    /// <summary>
    ///  Add task to the task manager.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="project">The project.</param>
    /// <param name="dcId">The design component id.</param>
    /// <param name="compId">The component id.</param>
    /// <param name="message">The message.</param>
    /// <param name="topic">The task topic.</param>
    /// <param name="navigator">The navigator.</param>
    Guid AddTask(TaskListCategory category,
        IProject project,
        ComponentIdentity dcId,
        ComponentIdentity compId,
        string message,
        ComponentTaskTopic topic,
        TaskListNavigationEventHandler navigator);

    /// <summary>
    /// Removes a task from the component task service.
    /// </summary>
    /// <param name="taskId">The id of the task to remove</param>
    void RemoveTask(Guid taskId);

    /// <summary>
    /// Clears all tasks from the designer.
    /// </summary>
    void ClearTasks();

    /// <summary>
    /// Clears all tasks from the designer matching the given task category.
    /// </summary>
    /// <param name="category">The category of the tasks to remove </param>
    void ClearTasks(TaskListCategory category);

    /// <summary>
    /// Clears tasks matching the given component identity.
    /// </summary>
    /// <param name="compId">The component identity</param>
    void ClearTasks(ComponentIdentity compId);

    /// <summary>
    /// Clears tasks matching the given category and component identity.
    /// </summary>
    /// <param name="category">The task category</param>
    /// <param name="compId">The component identity</param>
    void ClearTasks(TaskListCategory category, ComponentIdentity compId);

    /// <summary>
    /// Clears tasks matching the given component identity and topic.
    /// </summary>
    /// <param name="compId">The component identity</param>
    /// <param name="topic">The task topic</param>
    void ClearTasks(ComponentIdentity compId, ComponentTaskTopic topic);

    /// <summary>
    ///  Clears tasks associated with the components.
    /// </summary>
    /// <param name="category">The task category.</param>
    /// <param name="compId">The component identity.</param>
    /// <param name="topic">The task topic.</param>
    void ClearTasks(TaskListCategory category, ComponentIdentity compId, ComponentTaskTopic topic);

    /// <summary>
    /// Gets all tasks added to this service.
    /// </summary>
    /// <returns>
    /// A collection of all tasks added to this service.
    /// </returns>
    ICollection<ComponentTask> GetTasks();

    /// <summary>
    /// Gets tasks to this service matching the given category.
    /// </summary>
    /// <param name="category">The task category</param>
    /// <returns>
    /// A collection of matching task.
    /// </returns>
    ICollection<ComponentTask> GetTasks(TaskListCategory category);

    /// <summary>
    /// Gets tasks to this service matching the given component identity.
    /// </summary>
    /// <param name="compId">The component identity</param>
    /// <returns>
    /// A collection of matching task.
    /// </returns>
    ICollection<ComponentTask> GetTasks(ComponentIdentity compId);

    /// <summary>
    ///  Gets tasks for a category and component id.
    /// </summary>
    /// <param name="category">The task category.</param>
    /// <param name="compId">The component id.</param>
    ICollection<ComponentTask> GetTasks(TaskListCategory category, ComponentIdentity compId);

    /// <summary>
    ///  Creates a transaction object.
    /// </summary>
    IComponentTaskTransaction CreateTransaction();

    /// <summary>
    ///  Called when undo.
    /// </summary>
    /// <param name="component">Component that is being undone.</param>
    void OnUndo(IComponent component);

    /// <summary>
    ///  Called when component is changed.
    /// </summary>
    /// <param name="component">The component that was changed.</param>
    void OnComponentChanged(IComponent component);

    /// <summary>
    ///  Called by validators to turn off error list updates until all updates
    /// 	are made.
    /// </summary>
    void BeginUpdate();

    /// <summary>
    /// Return back to normal updates.
    /// </summary>
    void EndUpdate();
}
