using RaltaRix.Adapters.Web.Universal.Common;

namespace RaltaRix.Adapters.Web.Universal.Service
{

    /// <summary>
    /// Interface for specifying a handler for messages.  All the messages we are interested in
    /// are forwarded to all registered handlers
    /// </summary>
    public interface IUniversalWebSharingHandler
    {

        /// <summary>
        /// Handles Virtual Control Messages.  Receives Parameter as deserialized AdapterInfo; Known types are
        /// VirtualControlCreatedMessage and VirtualControlDestroyedMessage
        /// </summary>
        /// <param name="virtualControlMessage">VirtualControlCreatedMessage or VirtualControlDestroyedMessage</param>
        void VirtualControlMessageHandler(object virtualControlMessage);

        /// <summary>
        /// The name of the Handler, mostly for debugging purposes
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets a read only copy of the adapter info properties local to the message host.
        /// </summary>
        AdapterInfoProperties AdapterInfoProps { get; }

    }
}
