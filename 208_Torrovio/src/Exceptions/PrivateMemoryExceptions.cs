/*
 * Declares the exceptions the shared memory code raises: one for a handle that may not be used,
 * one for failed allocations with an optional message, and one for initialization failures that
 * also records whether the failure concerned private memory.
 */
using System;

namespace Torrovio.Exceptions
{
#pragma warning disable 1591

	/// <summary>
	/// Exception thrown when a non-null page value is to be used
	/// </summary>
	public class InvalidPrivateMemoryHandleException : ApplicationException
	{
		public InvalidPrivateMemoryHandleException()
		{
		}
	}

	/// <summary>
	/// Exception thrown when a private memory allocation fails
	/// </summary>
	public class PrivateMemoryAllocationException : ApplicationException
	{
		public PrivateMemoryAllocationException()
		{
		}

		public PrivateMemoryAllocationException(String message)
			: base (message)
		{
		}
	}

	/// <summary>
	/// Exception thrown when a FindWindow etc. fails at initialization time
	/// </summary>
	public class PrivateMemoryInitializationException : ApplicationException
	{
		private bool mIsPrivateMemory;

		public bool IsPrivateMemory
		{
			get
			{
				return mIsPrivateMemory;
			}
			set
			{
				mIsPrivateMemory = value;
			}
		}

		/// <summary>
		/// The flag goes through the public setter, so any holder of the exception can later change
		/// it.
		/// </summary>
		public PrivateMemoryInitializationException(String message, bool isPrivateMemory)
			: base(message)
		{
			this.IsPrivateMemory = isPrivateMemory;
		}
	}

#pragma warning restore 1591
}
