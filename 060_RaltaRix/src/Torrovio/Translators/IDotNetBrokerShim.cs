namespace Torrovio.Translators
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interface definition used to call low-level .NET methods on the Scout_Broker side.
    /// Anytime we reference types that would load a new framework version (like System.Windows or System.Windows.Forms), we have to do it
    /// using this strange IntPtr semantics.  Ugh.
    /// </summary>
    [GuidAttribute("366B236B-0841-46d9-AD76-4A0EF40058D9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDotNetBrokerShim
    {
        // NOTE: DO NOT REORDER THESE METHODS AS ORDER IS IMPORTANT FOR MARSHALLING
        // see the DotNetBrokerShim class for implementation
        /// <summary>
        /// Initializes the broker.
        /// </summary>
        /// <param name="hResponseWnd">
        /// The window handle that will receive messages from the C++ interop.
        /// </param>
        /// <param name="pfnRegisterHandler">
        /// The limited-privilege (in this case readonly) delegate (function pointer) the broker calls to register a
        /// message handler dispatcher in the C++ interop.
        /// </param>
        /// <param name="typeName">
        /// Name of the type used to obtain a translator from the .NET broker.
        /// </param>
        /// <param name="path">
        /// The path to the directory where the Scout.Interop.dll and IPC.Interop.dll files are
        /// </param>
        /// <param name="dotNetBrokerAssemblyName">Name of the .NET broker assembly to obtain full path information about.</param>
        /// <returns>0 on success; nonzero on failure</returns>
        /// <remarks>For .NET hosted in native code</remarks>
        [DispId(1)]
        int Initialize(
            int hResponseWnd,
            long pfnRegisterHandler,
            string typeName,
            string path,
            string dotNetBrokerAssemblyName);

        /// <summary>
        /// Starts the process of hooking the specified hwnd such that .NET events can be obtained by specified window via a call to <see
        /// cref="MethodCalledNotification(int, int)"/>.
        /// </summary>
        /// <param name="hWnd">The window handle to events for is needed.</param>
        /// <param name="beforeAdapter">Is the incoming window created before the application has set an adapter on it</param>
        /// <returns>0 on success; nonzero on failure</returns>
        [DispId(2)]
        int CreateExtenderWindow(int hWnd, bool beforeAdapter);

        /// <summary>
        /// Stops the process of hooking the specified hwnd.
        /// </summary>
        /// <param name="hWnd">The window handle to destroy.</param>
        /// <returns>0 on success; nonzero on failure</returns>
        [DispId(3)]
        int DestroyWindow(int hWnd);

        /// <summary>
        /// Fires a .NET method call notification to its matching registered native method.
        /// </summary>
        /// <param name="dotNetUiFramework">The framework of the .NET assembly that the object is contained within.</param>
        /// <param name="dotNetMethod">The method signature that has been called in the assembly's UI framework.</param>
        [DispId(4)]
        void MethodCalledNotification(int dotNetUiFramework, int dotNetMethod);
    }
}
