using System;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
    /// <summary>
    /// A window, kernel or shared memory handle inside a structure that 32 and 64 bit processes exchange: such
    /// handles carry 32 significant bits in either, so it is held in 32 bits and the layout is the same on both sides.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IpcHandle
    {
        private int mValue;

        public IpcHandle(int value)
        {
            mValue = value;
        }

        public IpcHandle(IntPtr handle)
        {
            mValue = unchecked((int)handle.ToInt64());
        }

        /// <summary>
        /// The handle for this process: sign-extended, as Windows does for 32 bit handles in a 64 bit process.
        /// </summary>
        public IntPtr ToIntPtr()
        {
            return new IntPtr(mValue);
        }

        public override string ToString()
        {
            return mValue.ToString("X8");
        }
    }

    /// <summary>
    /// A pointer-sized value (DWORD_PTR, WPARAM, LPARAM, LRESULT) inside a structure that 32 and 64 bit processes
    /// exchange: always held in 64 bits.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IpcPointer
    {
        private long mValue;

        public IpcPointer(long value)
        {
            mValue = value;
        }

        public IpcPointer(IntPtr value)
        {
            mValue = value.ToInt64();
        }

        /// <summary>
        /// The value for this process; in a 32 bit process the upper half is dropped.
        /// </summary>
        public IntPtr ToIntPtr()
        {
            return IntPtr.Size == 8 ? new IntPtr(mValue) : new IntPtr(unchecked((int)mValue));
        }

        public override string ToString()
        {
            return mValue.ToString("X16");
        }
    }
}
