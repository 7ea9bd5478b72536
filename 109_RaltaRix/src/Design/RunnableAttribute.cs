using System;

namespace RaltaRix.Design
{
    /// <summary>
    /// Says whether a design component can be run on its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class RunnableAttribute : Attribute
    {
        public bool IsRunnable { get; }

        public RunnableAttribute(bool isRunnable)
        {
            IsRunnable = isRunnable;
        }
    }
}
