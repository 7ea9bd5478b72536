using System;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// A control was asked for its target while it is not created (no target matched in time).
    /// </summary>
    public class ControlNotCreatedException : Exception
    {
        public ControlNotCreatedException(IControl control) :
            base($"The control {control?.FullName} is not created.")
        {
        }
    }
}
