/*
 * Declares the enums passed between the native side, the shim and the broker. These are the two
 * trace levels that Interop maps onto the Scout trace levels, the method notifications a UI
 * framework can report (Set = 0 up to RaiseEvent = 13, plus UnknownMethod = -1), and the
 * frameworks Unknown = 0, WinForms = 1 and Wpf = 2. The shim receives the last two as plain
 * integers and casts them, so these numeric values are the contract with its callers.
 */
using System;

namespace RaltaRix.Translators
{
    /// <summary>
    /// Enum type to process trace requests
    /// </summary>
    public enum TraceLevel
    {
        /// <summary>
        /// This is the default value, 0. Interop.Trace sends any level other than Error to the
        /// Scout Info level, without a prefix.
        /// </summary>
        Info,
        /// <summary>
        /// The only level that gets the "[ERROR] " prefix and the Scout Error level.
        /// </summary>
        Error
    };

    /// <summary>
    /// Defines events that can occur in different UI frameworks.
    /// </summary>
    public enum DotNetMethod
    {
        /// <summary>Represents the <c>Set</c> method of a WPF property.</summary>
        Set = 0,

        /// <summary>Represents the <c>OnPropertyChanged</c> method.</summary>
        OnPropertyChanged,

        /// <summary>Represents the <c>AddControl</c> method.</summary>
        AddControl,

        /// <summary>Represents the <c>RemoveControl</c> method.</summary>
        RemoveControl,

        /// <summary>Represents the initial method of a constructor.</summary>
        Construction,

        /// <summary>Represents the <c>Disposed</c> of the <c>Dispose</c> method.</summary>
        Disposed,

        /// <summary>Represents the <c>SetState</c> method.</summary>
        SetState,

        /// <summary>Represents the <c>SetState2</c> method.</summary>
        SetState2,

        /// <summary>Represents the <c>OnLoad</c> method of an WinForms form.</summary>
        FormOnLoad,

        /// <summary>Represents the <c>SuspendLayout</c> method.</summary>
        SuspendLayout,

        /// <summary>Represents the <c>ResumeLayout</c> method.</summary>
        ResumeLayout,

        /// <summary>Represents the <c>PerformLayout</c> method.</summary>
        PerformLayout,

        /// <summary>Represents the <c>OnFormClosed</c> method.</summary>
        OnFormClosed,

        /// <summary>Represents the <c>RaiseEvent</c> method.</summary>
        RaiseEvent,

        // following should be last item
        /// <summary>Represents an unknown (and possbiley misidentified) method.</summary>
        UnknownMethod = -1
    }

    /// <summary>
    /// Defines events that can occur in different UI frameworks.
    /// </summary>
    public enum DotNetUiFramework
    {
        /// <summary>Represents an unknown or unsupported user interface framework</summary>
        Unknown = 0,
        /// <summary>Represents WinForms as the user interface framework</summary>
        WinForms,
        /// <summary>Represents the Windows Presentation Framework (WPF) as the user interface framework</summary>
        Wpf,
    }
}
