/*
 * Exception raised when shared memory is used before the native layer has been initialized. It
 * carries a settable flag that tells whether the memory involved was private.
 */
using System;

namespace Torrovio.Common.Memory
{
	public class SharedMemoryInitializationException : ApplicationException
	{
        private bool mIsPrivateMemory;

        public bool IsPrivateMemory
        {
            get    { return (mIsPrivateMemory); }
            set   { mIsPrivateMemory = value; }
        }

		public SharedMemoryInitializationException(string message, bool isPrivateMemory) : base(message)
		{
            IsPrivateMemory = isPrivateMemory;
		}
	}
}
