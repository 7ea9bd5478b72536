/*
 * Splits outgoing CONTEXTMSG payloads into OPSPMSG chunks of at most VDAPI.MAX_SEND_BYTES and
 * reassembles incoming chunks into whole messages. ChunkMessage hands each BEGIN, SEQ and END
 * piece to the IMessageChunker. StoreData collects BEGIN and SEQ payloads in mData; on END it
 * decodes the buffer as UTF-8 XML through the serializer and raises MessageReceived. Incoming
 * chunks must arrive in order and for one message at a time, because mData is a single buffer per
 * instance.
 */
using System;
using System.Text;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
    /// <summary>
    /// Handler class for CONTEXTMSG messages.
    /// </summary>
    public class ContextMessageHandler
    {
        /// <summary>
        /// Static, so ChunkMessage calls are serialized across every handler instance, not just
        /// within one.
        /// </summary>
        private static readonly object mMessageSyncRoot = new object();
        public event ContextMessageEventHandler MessageReceived;

        /// <summary>
        /// Holds the partly reassembled incoming message and is null between messages.
        /// </summary>
        private byte[] mData;
        private IMessageChunker mChunker;
        private ISerializerService mSerializerService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMessageHandler"/> class.
        /// </summary>
        /// <param name="serializerService">The serializer to use for serialzing outgoing CONTEXTMSG's and deserializing incoming CONTEXTMSG's</param>
        /// <param name="chunker">The message chunker</param>
        public ContextMessageHandler(ISerializerService serializerService, IMessageChunker chunker)
        {
            mSerializerService = serializerService;
            mChunker = chunker;
        }

        /// <summary>
        /// Processes incuming OPSPMSG messags, and fires events as needed.
        /// </summary>
        /// <param name="msg">The incoming OPSPMSR message</param>
        /// <param name="hMemory">The shared memory location. Currently not used.</param>
        public void StoreData(VDAPI.OPSPMSG msg, IntPtr hMemory, string uniqueId)
        {
            string traceMessage = mChunker.ContextName + ": Receiving " + (VDAPI.OPSPMSGTYPE)msg.uType + " [ChunkId=" + msg.uChunkId + "]";

            // set the triggers to indicate that we received a message
            mChunker.MessageChunkReceived.Set();

            if(msg.uType == (int)VDAPI.OPSPMSGTYPE.OPSP_TYPE_BEGIN)
            {
                // A BEGIN replaces any earlier buffer, which drops the remains of an unfinished
                // message.
                mData = msg.Message;
                Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, traceMessage + " [length=" + mData.Length + "]");
            }

            if(msg.uType == (int)VDAPI.OPSPMSGTYPE.OPSP_TYPE_SEQ)
            {
                mData = ArrayCat(mData, msg.Message);
                Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, traceMessage + " [length=" + mData.Length + "] Concatenating segments");
            }

            if(msg.uType == (int)VDAPI.OPSPMSGTYPE.OPSP_TYPE_END)
            {
                // A null buffer here means no BEGIN came first, so the whole message arrived as a
                // single END chunk.
                bool isSingleSegment = (mData == null);
                mData = ArrayCat(mData, msg.Message);
                Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, traceMessage + " [length=" + mData.Length + "] " + ((isSingleSegment) ? "Single segment" : "Multi segment") + " message");

                VDAPI.CONTEXTMSG contextMsg = ContextMessageHandler.DeserializeMessage(this.mSerializerService,  mData);
                // Cleared so the next incoming message starts from an empty buffer.
                mData = null;

                // The compression flag passed on comes from the END chunk only.
                if(MessageReceived != null)
                    MessageReceived(new ContextMessageArgs(contextMsg, msg.IsCompressed, uniqueId));
            }
        }

        /// <summary>
        /// Segment and send a message
        /// </summary>
        /// <param name="data"></param>
        /// <param name="internalMsgType"></param>
        public void ChunkMessage(byte[] data, VDAPI.INTERNALMSGTYPE internalMsgType, CitrixMessageData citrixMessageData)
        {
            // Example with 4500 bytes and a 2000-byte limit: BEGIN sends bytes 0–1999 and leaves
            // 2500. The loop then sends bytes 2000–3999 as SEQ and leaves 500, and END sends the
            // last 500. A payload of 2000 bytes or less goes out as one END chunk, which matches
            // StoreData's single-segment case.
            lock(mMessageSyncRoot)
            {
                int maxSendBytes        = VDAPI.MAX_SEND_BYTES;
                byte[] tempDataArray    = new byte[data.Length];
                byte[] buffMax          = new byte[VDAPI.MAX_SEND_BYTES];

                // the message can fit in one opspmsg
                if(data.Length <= maxSendBytes)
                {
                     Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, mChunker.ContextName + ": Sending a message to context=" + mChunker.ContextUniqueId + ". " + citrixMessageData +
                                                                             ". No segmenting required");
                    mChunker.SendChunkedMessage(data, internalMsgType, VDAPI.OPSPMSGTYPE.OPSP_TYPE_END, citrixMessageData);
                }
                else
                {
                     Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, mChunker.ContextName + ": Sending a message to context=" + mChunker.ContextUniqueId + ". " + citrixMessageData +
                                                                             ". The message size " + data.Length + " will be segmented into " + maxSendBytes + " byte blocks");

                    data.CopyTo(tempDataArray, 0);
                    Array.Copy(tempDataArray, buffMax, maxSendBytes);

                    // calculate the required size to hold the remaining data
                    int bytesLength = tempDataArray.Length - buffMax.Length;

                    mChunker.SendChunkedMessage(buffMax, internalMsgType, VDAPI.OPSPMSGTYPE.OPSP_TYPE_BEGIN, citrixMessageData);

                    byte[] bytes = new byte[bytesLength];

                    // Each pass copies the unsent tail of tempDataArray into bytes, sends its
                    // first maxSendBytes and reduces bytesLength by that amount. The loop stops
                    // once the remainder fits in one chunk, which can be exactly maxSendBytes.
                    for( ; bytesLength > maxSendBytes ; )
                    {
                        Array.Copy(tempDataArray, tempDataArray.Length - bytesLength, bytes, 0, bytesLength);

                        Array.Copy(bytes, buffMax, maxSendBytes);
                        mChunker.SendChunkedMessage(buffMax, internalMsgType, VDAPI.OPSPMSGTYPE.OPSP_TYPE_SEQ, citrixMessageData);

                        bytesLength = bytes.Length - buffMax.Length;
                        
                        bytes = new byte[bytesLength];
                    }
                    // The final remainder, between 1 and maxSendBytes bytes long, is sent as END.
                    Array.Copy(tempDataArray, tempDataArray.Length - bytesLength, bytes, 0, bytesLength);                    
 
                    mChunker.SendChunkedMessage(bytes, internalMsgType, VDAPI.OPSPMSGTYPE.OPSP_TYPE_END, citrixMessageData);
                }
            }
        }
    
        // helper methods
        private static byte[] ArrayCat(byte[] byteArray1, byte[] byteArray2)
        {
            // Treats null as empty, so appending to a null buffer just copies the second array,
            // and two nulls give an empty array.
            int len1 = 0;
            int len2 = 0;

            if(byteArray1 != null)
                len1 = byteArray1.Length;

            if(byteArray2 != null)
                len2 = byteArray2.Length;

            byte[] buf  = new byte[len1 + len2];

            if(byteArray1 != null)
                byteArray1.CopyTo(buf, 0);

            if(byteArray2 != null)
                Array.Copy(byteArray2, 0, buf, len1, len2);

            return buf;
        }

        /// <summary>
        /// If decoding or deserializing throws, the exception is published and a default struct is
        /// returned, with uType 0 and null wParam and lParam. Listeners therefore still receive an
        /// event.
        /// </summary>
        private static VDAPI.CONTEXTMSG DeserializeMessage(ISerializerService serializerService, byte[] data)
        {
            VDAPI.CONTEXTMSG contextMsg = new VDAPI.CONTEXTMSG();
            try
            {
                Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, "Deserializing message of length " + data.Length);
                string xml = System.Text.Encoding.UTF8.GetString(data);

                contextMsg = serializerService.Deserialize<VDAPI.CONTEXTMSG>(xml);    
            }
            catch(Exception ex)
            {
                Diagnostic.PublishException(ex, null);
            }

            return contextMsg;
        }
    }
}
