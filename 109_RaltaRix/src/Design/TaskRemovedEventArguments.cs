/*
 * Identifies a removed task by Guid; Guid.Empty throws ArgumentNullException, so Id is never
 * empty.
 */
using System;

namespace RaltaRix.Design
{
    public class TaskRemovedEventArguments : EventArgs
    {
        /// <summary>
        /// Initialize a new instance of <see cref="TaskRemovedEventArguments"/>.
        /// </summary>
        public TaskRemovedEventArguments(Guid id)
        {
            if (id == Guid.Empty)
                throw new ArgumentNullException("id");

            Id = id;
        }

        public Guid Id { get; private set; }
    }
}
