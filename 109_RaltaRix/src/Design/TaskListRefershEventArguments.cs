/*
 * Carries the ComponentIdentity whose task list should be refreshed; null or empty ids throw
 * ArgumentNullException, so Id is always a non-empty identity.
 */
using System;

namespace RaltaRix.Design
{
    public class TaskListRefershEventArguments : EventArgs
    {
        /// <summary>
        /// Initialize a new instance of <see cref="TaskListRefershEventArguments"/>.
        /// </summary>
        public TaskListRefershEventArguments(ComponentIdentity id)
        {
            if(ComponentIdentity.IsNullOrEmpty(id))
                throw new ArgumentNullException("id");

            Id = id;
        }

        public ComponentIdentity Id { get; private set; }
    }
}
