using System;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Event data of an interaction of the interaction host: the key of the interaction.
    /// </summary>
    public class InteractionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the key of the interaction.
        /// </summary>
        public object Key { get; private set; }

        public InteractionEventArgs(object interactionKey)
        {
            Key = interactionKey;
        }
    }

    /// <summary>
    /// Event data of an interaction that is requested to close, before it has been closed.
    /// </summary>
    public class InteractionClosingEventArgs : InteractionEventArgs
    {
        public InteractionClosingEventArgs(object interactionKey)
            : base(interactionKey)
        {
        }
    }
}
