using System;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Event data of a change of the interaction host's context information.
    /// </summary>
    public class ContextValueChangedArgs : EventArgs
    {
    }
}
