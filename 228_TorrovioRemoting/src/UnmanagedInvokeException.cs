using System;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Exception raised by the unmanaged side of an invoke.
    /// </summary>
    [Serializable]
    internal class UnmanagedInvokeException : ApplicationException
    {
        protected string mDescription;
        protected string mFailingRoutine;

        public UnmanagedInvokeException(string description, string failingRoutine) : base(description)
        {
            mDescription = description;
            mFailingRoutine = failingRoutine;
        }

    }
}
