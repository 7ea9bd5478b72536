/*
 * Event data for one received Windows Forms Message, with its compression flag and the id of the
 * context it came from. All three values are set once, in the constructor.
 */
using System;
using System.Windows.Forms;

namespace Torrovio.RaltaRix.Citrix
{
    public class CitrixMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message is a struct, so this property holds its own copy of the received message.
        /// </summary>
        public Message Message { get; }

        public bool IsCompressed { get; }

        public string ContextId { get; }

        /// <summary>
        /// Constructs a new citrix message object of input args.
        /// </summary>
        /// <param name="message">The citrix message data corresponding to the connection.</param>
        /// <param name="isCompressed">Flag indicates whether pay-load data is compressed.</param>
        public CitrixMessageEventArgs(Message message, bool isCompressed, string contextId)
        {
            Message = message;
            IsCompressed = isCompressed;
            ContextId = contextId;
        }
    }
}
