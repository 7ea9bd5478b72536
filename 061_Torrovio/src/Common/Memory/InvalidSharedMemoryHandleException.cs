/*
 * Exception raised when a shared memory handle is invalid or cannot be opened.
 */
using System;

namespace Torrovio.Common.Memory
{
	public class InvalidSharedMemoryHandleException : ApplicationException
	{
		public InvalidSharedMemoryHandleException()
		{
		}
	}
}
