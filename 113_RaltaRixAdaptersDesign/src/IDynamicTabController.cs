using System;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// This interface defines an service for adding a standard type of dynamic tab to the adapter designer.
    /// </summary>
    public interface IDynamicTabController
    {
        /// <summary>
        /// Add a specific type of dynamic tab to the adapter designer.
        /// </summary>
        /// <param name="type">Type of tab to add</param>
        void AddDesignerTab(DynamicDesignerTabType type);
   }
}
