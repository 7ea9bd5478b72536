/*
 * An immutable envelope for one message on the context channel. The constructor stores the
 * protocol number, transaction id, payload, message id and compression flag, and derives a
 * readable protocol label that ToString uses.
 */
namespace Torrovio.RaltaRix.Citrix
{
    public class CitrixMessageData
    {
        private string mMessageProtocolType;

        public CitrixMessageData(int messageProtocol, byte[] transactionId = null, byte[] messageContents = null, string messageId = "NoId", bool isCompressed = false)
        {
            // Only the context request and response numbers get fixed labels. Any other protocol,
            // for example WM_OS_CONTEXT_INVOKE_METHOD_REQUEST, falls through to the else branch
            // and reuses messageId as its label, and messageId defaults to "NoId".
            if (messageProtocol == ContextProtocol.WM_OS_CONTEXT_RESPONSE)
            {
                mMessageProtocolType = "CONTEXT_RESPONSE";
            }
            else if (messageProtocol == ContextProtocol.WM_OS_CONTEXT_REQUEST)
            {
                mMessageProtocolType = "CONTEXT_REQUEST";
            }
            else
            {
                mMessageProtocolType = messageId;
            }

            MessageProtocol = messageProtocol;
            TransactionId = transactionId;
            // TransactionId and MessageContents keep the caller's array references as passed, and
            // either may be null.
            MessageContents = messageContents;
            MessageId = messageId;
            IsCompressed = isCompressed;
        }

        /// <summary>
        /// Gets the type of Citrix message being sent.
        /// </summary>
        public int MessageProtocol { get; }

        /// <summary>
        /// Gets an array of bytes that represents the transaction ID.
        /// </summary>
        public byte[] TransactionId { get; }

        /// <summary>
        /// Gets an array of bytes that represents payload contents.
        /// </summary>
        public byte[] MessageContents { get; }

        /// <summary>
        /// Gets an identifier for the message.
        /// </summary>
        public string MessageId { get; }

        /// <summary>
        /// Gets whether the payload data compressed.
        /// Flag is only used for Citrix contexts.
        /// </summary>
        public bool IsCompressed { get; }

        public string MessageProtocolType
        {
            get { return mMessageProtocolType; }
        }

        public override string ToString()
        {
            // Example: protocol WM_OS_CONTEXT_REQUEST with the default id gives "messageId=NoId
            // protocol=CONTEXT_REQUEST ", including the trailing space.
            return $"messageId={MessageId} protocol={MessageProtocolType} ";
        }
    }
}
