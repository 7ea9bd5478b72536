using System.Collections.Generic;
using RaltaRix.Adapters.Windows;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// This class simply holds a node and a collection of window sets. The idea is that when a process is being edited, we want to show
    /// windows that have been created or destroyed and are in play as this is the likely time that people want to re-evaluate windows for
    /// exclusions. So we keep a collection of windows that have been created and once one is destroyed we remove it from the created
    /// collection and add it to the destroyed collection just in case we refresh. 
    /// </summary>
    public class ProcessNodeData
    {
        /// <summary>
        /// Gets or sets the node that belongs to this data object
        /// </summary>
        public WindowTreeNode Node { get; set; }

        /// <summary>
        /// Windows that have been created since the process or this window was created
        /// </summary>
        public List<IWindow> CreatedWindows { get; } = new List<IWindow>();

        /// <summary>
        /// Windows that have been destroyed since the process or this window was created
        /// </summary>
        public List<IWindow> DestroyedWindows { get; } = new List<IWindow>();
    }
}
