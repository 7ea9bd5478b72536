/*
 * Task list contract. Tasks are added per category and solution item, optionally with a line and
 * column or an attached data object, and AddTask returns a Guid that RemoveTask later takes. The
 * Clear overloads narrow removal to an item, a category or both. BeginUpdate and EndUpdate bracket
 * a batch of changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Resources;
using System.Xml.Serialization;
using RaltaRix.Solution;
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region ITaskListService

    public interface ITaskListService
    {
        event TaskRemovedEventHandler OnTaskRemoved;
        event EventHandler OnClear;
        event TaskListRefershEventHandler OnRefresh;
        void Activate(TaskListCategory category);
        void Clear();
        void Clear(ISolutionItem item);
        void Clear(TaskListCategory category);
        void Clear(TaskListCategory category, ISolutionItem item);
        /// <summary>
        /// The four AddTask overloads combine the optional position and data arguments. Keep the
        /// returned Guid, since a single task can only be removed through it.
        /// </summary>
        Guid AddTask(TaskListCategory category, ISolutionItem item, string description);
        Guid AddTask(TaskListCategory category, ISolutionItem item, string description, object data);
        Guid AddTask(TaskListCategory category, ISolutionItem item, string description, int line, int column);
        Guid AddTask(TaskListCategory category, ISolutionItem item, string description, int line, int column, object data);
        void RemoveTask(Guid taskId);
        bool ContainsTasks(IProject project);
        bool ContainsErrors(IProject project);
        ICollection<TaskInformation> GetTasks(ISolutionItem item);
        void Refresh(ComponentIdentity id);
        void Refresh(IComponent component);
        /// <summary>
        /// Declared as a pair with EndUpdate. Calling EndUpdate in a finally block keeps an
        /// exception during a batch from leaving updates begun but never ended.
        /// </summary>
        void BeginUpdate();
        void EndUpdate();
    }

    #endregion

    #region TaskListCategory

    /// <summary>
    /// Information is 0, Warning 1, Error 2 and BuildError 3.
    /// </summary>
    public enum TaskListCategory { Information, Warning, Error, BuildError }

    #endregion

    #region Delegates

    public delegate void TaskListNavigationEventHandler(object sender, TaskListNavigationEventArgs args);
    public delegate void TaskListRefershEventHandler(object sender, TaskListRefershEventArguments args);
    public delegate void TaskRemovedEventHandler(object sender, TaskRemovedEventArguments args);

    #endregion
}
