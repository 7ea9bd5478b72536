using System;

namespace Torrovio.Common.Memory
{
    /// <summary>
    /// A block of memory shared with other processes: its handle, where it lies in this process, and reading and
    /// writing its content.
    /// </summary>
    public interface IMemory
    {
        IntPtr Handle { get; }
        IntPtr Pointer { get; }
        int Size { get; }

        void Allocate(int size);
        void Deallocate();
        void DeallocateAll();
        void Clear();

        byte[] ReadBytes();
        byte[] ReadBytes(int length);
        string ReadStringAnsi();
        string ReadStringAnsi(int length);
        string ReadStringUnicode();
        string ReadStringUnicode(int length);
        object ReadStructure(Type type);

        void WriteBytes(byte[] value);
        void WriteStringAnsi(string value);
        void WriteStringUnicode(string value);
        void WriteStructure(object value);
    }
}
