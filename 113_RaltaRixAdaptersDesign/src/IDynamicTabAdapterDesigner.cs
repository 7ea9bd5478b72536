using System;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// This enumerated type defines the available types of adapter designer tabs.
    /// </summary>
    public enum DynamicDesignerTabType
    {
        /// <summary>
        /// Web controls
        /// </summary>
        WebControls,

        /// <summary>
        /// Legacy web controls
        /// </summary>
        LegacyWebControls,

        /// <summary>
        /// Virtual (mainframe emulation) controls
        /// </summary>
        VirtualControls,

        /// <summary>
        /// Rectangles of the virtual controls of a virtual control container, which are no IControl objects
        /// </summary>
        Rectangles
    }

    /// <summary>
    /// This interface defines a service for getting and setting the type an adapter designer's dynamic tab.
    /// </summary>
    public interface IDynamicTabAdapterDesigner
    {
        /// <summary>
        /// Return the CLR type for the specified type of dynamic tab.
        /// </summary>
        /// <param name="tabType">Type of dynamic tab</param>
        /// <returns>CLR type of dynamic tab</returns>
        Type GetTabType(DynamicDesignerTabType tabType);

        /// <summary>
        /// Assign a CLR type to a type of dynamic tab.
        /// </summary>
        /// <param name="tabType">Type of dynamic tab</param>
        /// <param name="type">CLR type to assign</param>
        void SetTabType(DynamicDesignerTabType tabType, Type type);
    }
}
