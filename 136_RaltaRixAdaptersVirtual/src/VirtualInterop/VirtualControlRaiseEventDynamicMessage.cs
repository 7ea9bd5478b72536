using System;
using System.Runtime.InteropServices;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// Sent through shared memory when a virtual control raised an event whose JSON arguments are too
    /// large for a VirtualControlRaiseEventMessage: the arguments stand in a shared memory block of their
    /// own, which the reader frees when it unmarshals them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class VirtualControlRaiseEventDynamicMessage
    {
        public IpcUri Uri;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string EventName;
        public IpcHandle ArgsHandle;
        public int ArgsLength;

        /// <summary>Writes the JSON arguments into a shared memory block that stays until the reader unmarshals them.</summary>
        public void MarshalArguments(string jsonArgs)
        {
            SharedMemory argsMemory = new SharedMemory(jsonArgs ?? string.Empty, true);
            argsMemory.FreeOnDispose = false;
            ArgsHandle = new IpcHandle(argsMemory.Handle);
            ArgsLength = (jsonArgs ?? string.Empty).Length;
        }

        /// <summary>Reads the JSON arguments back and frees their shared memory block.</summary>
        public string UnmarshalArguments()
        {
            using (SharedMemory argsMemory = new SharedMemory(ArgsHandle))
            {
                return argsMemory.ReadStringUnicode(ArgsLength);
            }
        }
    }
}
