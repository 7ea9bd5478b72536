/*
 * Holds the ComponentIdentity of a project whose assembly changed, set once by the constructor and
 * read-only afterwards.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Design
{
    public class ProjectAssemblyModifedEventArgs
    {
        /// <summary>
        /// Initialize a new instance of <see cref="ProjectAssemblyModifedEventArgs"/>.
        /// </summary>
        public ProjectAssemblyModifedEventArgs(ComponentIdentity projectId)
        {
            ProjectId = projectId;
        }

        public ComponentIdentity ProjectId { get; private set; }
    }
}
