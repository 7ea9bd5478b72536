/*
 * Bit flags naming the kinds of change that occurred, so several can be set at once and None,
 * zero, means no change. The aliases declared after these bits reuse their values, so a value
 * alone cannot tell ExistsChanged or ChildrenExists from HierarchyChanged, or ScreenChanged from
 * TextChanged.
 */
using System;

namespace RaltaRix.Adapters
{
    [Flags]
    public enum IdleChange
    {
        None = 0x0,
        /// <summary>
        /// Each value is a distinct bit, so combinations stay readable; for example,
        /// HierarchyChanged | TextChanged gives 0x1 + 0x8 = 0x9, and masking with 0x8 tests for the
        /// text change.
        /// </summary>
        HierarchyChanged = 0x1,
        VisibilityChanged = 0x2,
        ActivationChanged = 0x4,
        TextChanged = 0x8,
        Other = 0x10,
        /// <summary>Virtual controls were created or destroyed: the control hierarchy changed.</summary>
        ExistsChanged = HierarchyChanged,
        /// <summary>Controls were shown or hidden: the control collection must be read again.</summary>
        ChildrenExists = HierarchyChanged,
        /// <summary>A text changed: screens in the background must be evaluated again.</summary>
        ScreenChanged = TextChanged
    }
}
