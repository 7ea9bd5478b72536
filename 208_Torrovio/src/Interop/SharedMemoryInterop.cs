using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
    /// <summary>
    /// Stands in for the native shared memory allocator: a block is a named memory map ("Torrovio.SharedMemory.&lt;handle&gt;")
    /// that any process on this machine can open by its handle. The block's first four bytes hold its size; the
    /// pointer handed out points past them. Each allocate or open in a process adds a reference that
    /// <see cref="FreeSharedMemory"/> takes away; the last one unmaps the block in that process.
    /// </summary>
    public static class SharedMemoryInterop
    {
        private const string MAP_PREFIX = "Torrovio.SharedMemory.";
        private const int HEADER_SIZE = sizeof(int);

        private static readonly object sSync = new object();
        private static readonly Dictionary<long, Block> sBlocks = new Dictionary<long, Block>();
        private static readonly Dictionary<long, Block> sLargeViews = new Dictionary<long, Block>();
        private static readonly Random sRandom = new Random();
        private static string sSearchPath;

        public static bool IsInitialized { get; private set; }

        /// <param name="searchPath">The folder of the native modules; the memory maps need none.</param>
        public static void Initialize(string searchPath)
        {
            sSearchPath = searchPath;
            IsInitialized = true;
        }

        public static bool IsSharedMemoryInitialized()
        {
            return IsInitialized;
        }

        /// <summary>
        /// Allocates a block of <paramref name="size"/> bytes, zeroed.
        /// </summary>
        /// <param name="handle">The block's handle, which other processes open it by.</param>
        /// <param name="pid">The process the block is meant for; any process can open it here.</param>
        /// <returns>The block's memory in this process.</returns>
        public static IntPtr AllocateSharedMemory(out IntPtr handle, uint size, uint pid, uint flags, string caller)
        {
            lock (sSync)
            {
                while (true)
                {
                    var candidate = sRandom.Next(2, int.MaxValue);
                    try
                    {
                        var map = MemoryMappedFile.CreateNew(MAP_PREFIX + candidate, size + HEADER_SIZE);
                        var block = new Block(map, size + HEADER_SIZE);
                        Marshal.WriteInt32(block.Start, (int)size);
                        sBlocks[candidate] = block;
                        handle = new IntPtr(candidate);
                        return block.Start + HEADER_SIZE;
                    }
                    catch (IOException)
                    {
                        // that name is taken by another block: draw again
                    }
                }
            }
        }

        /// <summary>
        /// Opens the block <paramref name="handle"/> in this process.
        /// </summary>
        /// <param name="size">Receives the block's size.</param>
        /// <returns>The block's memory, or <see cref="IntPtr.Zero"/> when there is no such block.</returns>
        public static IntPtr OpenSharedMemory(IntPtr handle, ref uint size, uint flags, string caller)
        {
            lock (sSync)
            {
                Block block;
                if (!sBlocks.TryGetValue(handle.ToInt64(), out block))
                {
                    try
                    {
                        var map = MemoryMappedFile.OpenExisting(MAP_PREFIX + handle.ToInt64());
                        block = new Block(map, 0);
                        block.References = 0;
                        sBlocks[handle.ToInt64()] = block;
                    }
                    catch (IOException)
                    {
                        return IntPtr.Zero;
                    }
                }
                block.References++;
                size = (uint)Marshal.ReadInt32(block.Start);
                return block.Start + HEADER_SIZE;
            }
        }

        /// <summary>
        /// Takes away one reference of this process to the block.
        /// </summary>
        /// <returns>The references this process still holds; 0 once the block is unmapped here, -1 for an unknown handle.</returns>
        public static int FreeSharedMemory(IntPtr handle)
        {
            lock (sSync)
            {
                Block block;
                if (!sBlocks.TryGetValue(handle.ToInt64(), out block))
                {
                    return -1;
                }
                if (--block.References > 0)
                {
                    return block.References;
                }
                sBlocks.Remove(handle.ToInt64());
                block.Dispose();
                return 0;
            }
        }

        /// <summary>
        /// Makes an allocation of <paramref name="size"/> bytes too large for the block heap and maps a view of it.
        /// </summary>
        /// <param name="allocation">Receives the allocation, for <see cref="DestroyLargeAllocation"/>.</param>
        /// <returns>The view, for <see cref="FreeLargeView"/>; <see cref="IntPtr.Zero"/> when it cannot be made.</returns>
        public static IntPtr OpenLargeAllocation(ref IntPtr allocation, int size)
        {
            IntPtr handle;
            var view = AllocateSharedMemory(out handle, (uint)size, 0, 0, "OpenLargeAllocation");
            lock (sSync)
            {
                sLargeViews[view.ToInt64()] = sBlocks[handle.ToInt64()];
            }
            allocation = handle;
            return view;
        }

        public static void FreeLargeView(IntPtr view)
        {
            lock (sSync)
            {
                sLargeViews.Remove(view.ToInt64());
            }
        }

        public static void DestroyLargeAllocation(IntPtr allocation)
        {
            while (FreeSharedMemory(allocation) > 0)
            {
            }
        }

        /// <summary>
        /// The blocks this process holds open, by handle, with a copy of each block's bytes (for the shared memory monitor).
        /// </summary>
        public static Dictionary<long, byte[]> GetOpenBlocks()
        {
            lock (sSync)
            {
                var result = new Dictionary<long, byte[]>();
                foreach (var entry in sBlocks)
                {
                    var size = Marshal.ReadInt32(entry.Value.Start);
                    var contents = new byte[size];
                    Marshal.Copy(entry.Value.Start + HEADER_SIZE, contents, 0, size);
                    result[entry.Key] = contents;
                }
                return result;
            }
        }

        private sealed class Block : IDisposable
        {
            private readonly MemoryMappedFile mMap;
            private readonly MemoryMappedViewAccessor mView;

            public unsafe Block(MemoryMappedFile map, long size)
            {
                mMap = map;
                mView = map.CreateViewAccessor(0, size);
                byte* pointer = null;
                mView.SafeMemoryMappedViewHandle.AcquirePointer(ref pointer);
                Start = new IntPtr(pointer + mView.PointerOffset);
            }

            public IntPtr Start { get; private set; }
            public int References = 1;

            public void Dispose()
            {
                mView.SafeMemoryMappedViewHandle.ReleasePointer();
                mView.Dispose();
                mMap.Dispose();
            }
        }
    }
}
