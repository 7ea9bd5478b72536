using System;
using Torrovio.Memory;

namespace Torrovio.Interop
{
    /// <summary>
    /// A lease of shared memory handed between the two sides of a remoting queue: the side that writes it passes
    /// its <see cref="Page"/> in the answer, the other side opens the page to read it. <c>heap</c> names the memory
    /// the queue's leases belong to.
    /// </summary>
    public class PrivateSharedMemory : SharedMemory
    {
        /// <summary>
        /// A new lease holding <paramref name="value"/> as Unicode text.
        /// </summary>
        public PrivateSharedMemory(IntPtr heap, string value)
            : base(value, true)
        {
            Heap = heap;
        }

        /// <summary>
        /// Opens the lease <paramref name="page"/> written by the other side.
        /// </summary>
        public PrivateSharedMemory(IntPtr heap, int page)
            : base(new IntPtr(page))
        {
            Heap = heap;
        }

        public IntPtr Heap { get; private set; }

        /// <summary>
        /// What the other side opens the lease by.
        /// </summary>
        public int Page => Handle.ToInt32();
    }
}
