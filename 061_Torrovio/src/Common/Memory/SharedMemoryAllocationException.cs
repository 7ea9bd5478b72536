/*
 * Exception raised when a shared memory block cannot be allocated, is not allocated, or is too
 * small for a write.
 */
using System;

namespace Torrovio.Common.Memory
{
	public class SharedMemoryAllocationException : ApplicationException
	{
		public SharedMemoryAllocationException() : base()
		{
		}

		public SharedMemoryAllocationException(string message) : base(message)
		{
		}
	}
}
