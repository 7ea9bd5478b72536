/*
 * Declares the contract between the COM-visible shim and the managed broker. The object returned
 * by the broker's GetBroker must implement IFrameworkEvents. The shim casts its raw integer
 * arguments to these two enums and forwards window and method-call notifications to it.
 */
using System;
using Translators.DotNet.Common;

namespace RaltaRix.Translators
{
    public enum DotNetUiFramework : Int32
    {
        Unknown = 0,
        WinForms = 1,
        Wpf = 2,
    }

    public enum DotNetMethod : Int32
    {
        Set = 0,
        OnPropertyChanged = 1,
        AddControl = 2,
        RemoveControl = 3,
        Construction = 4,
        Disposed = 5,
        SetState = 6,
        SetState2 = 7,
        FormOnLoad = 8,
        SuspendLayout = 9,
        ResumeLayout = 10,
        PerformLayout = 11,
        OnFormClosed = 12,
        RaiseEvent = 13,
        UnknownMethod = -1
    }

    public interface IFrameworkEvents
    {
        /// <summary>
        /// The shim turns this result into its COM status code: true becomes 0 and false becomes
        /// -1.
        /// </summary>
        bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter);
        bool WindowDestroyedNotification(IntPtr hwnd);
        void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method);
    }
}
