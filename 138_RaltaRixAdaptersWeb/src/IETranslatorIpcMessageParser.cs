/*
 * Turns a custom IPC notification into an IETranslatorIpcMessage by following two shared-memory
 * handles. The 64-bit message data is the handle to an IpcApplicationMessage; its MessageId
 * becomes the window handle, and its Data field is the handle to an IeEventData structure that
 * holds the document, the document id and the timestamp. Any invalid handle or unreadable
 * structure is traced as an error, and Parse then returns null instead of throwing. The
 * applicationId and messageId arguments are not used.
 */
using System;
using RaltaRix.Adapters.Windows;
using Torrovio.Memory;
using RaltaRix.Diagnostics;
using Torrovio.ScoutRemoting;
using RaltaRix.Adapters.Web.NativeInterfaces;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// IE Translator custom IPC message parser
    /// </summary>
    /// <remarks>
    /// To recieve IPC messages from your custom application	 
    /// the IE translator filter will call Parse on your custom 
    /// IpcMessageParser when a custom message is recieved.
    /// 
    /// To conserve prcoess resources, the IE Translator filter 
    /// maintains a single instance of each custom application's 
    /// IpcMessageParser, even if there are multiple instances 
    /// of that application running.
    /// </remarks>
    internal class IETranslatorIpcMessageParser : IIpcCustomMessageParser
    {
        public override string ToString()
        {
            return "IE Translator custom IPC message parser";
        }

        /// <summary>
        /// Parses the specified application id.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="messageId">The message id.</param>
        /// <param name="messageData">The message data.</param>
        /// <returns><c>null</c> if the message was invalid, or an <see cref="IWindowCustomIpcMessage"/> object.</returns>
        public object Parse(UInt32 applicationId, UInt32 messageId, UInt64 messageData)
        {
            // Retrieve the shared memory pointer here.
            IntPtr sharedMemoryPointer = (IntPtr)messageData;
            // An invalid handle is traced with its hex value and ends parsing with null before any
            // shared memory is opened.
            if (sharedMemoryPointer == SharedMemory.INVALID_MEMORY)
            {
                Diagnostic.TraceError(TraceCategory.WEB, null, null, string.Format("IETranslatorIpcMessageParser.Parse: IpcApplicationMessage shared memory handle is invalid: {0:X8}", messageData));
                return null;
            }

            // Get the IpcApplicationMessage that contains the fundamental info for this message
            IpcApplicationMessage ipcApplicationMessage = null;
            // The structure is read inside the using block, and only the object already read is
            // used after the block disposes the SharedMemory.
            using (SharedMemory sharedMemory = new SharedMemory(sharedMemoryPointer, true))
            {
                ipcApplicationMessage = sharedMemory.ReadStructure(typeof(IpcApplicationMessage)) as IpcApplicationMessage;
                if (ipcApplicationMessage == null)
                {
                    Diagnostic.TraceError(TraceCategory.WEB, null, null, string.Format("IETranslatorIpcMessageParser.Parse: Error reading IpcApplicationMessage from shared memory handle {0:X8}", messageData));
                    return null;
                }
            }
            // The outer message's MessageId field carries the window handle, not a message number.
            IntPtr windowHandle = ipcApplicationMessage.MessageId.ToIntPtr();

            // Retrieve the shared memory pointer to the IETranslatorIpcMessage struct
            sharedMemoryPointer = (IntPtr)ipcApplicationMessage.Data;
            // The second handle gets the same check, and its own value, not the outer one, goes
            // into the trace.
            if (sharedMemoryPointer == SharedMemory.INVALID_MEMORY)
            {
                Diagnostic.TraceError(TraceCategory.WEB, null, null, string.Format("IETranslatorIpcMessageParser.Parse: IpcApplicationMessage.Data is invalid: {0:X8}", ipcApplicationMessage.Data));
                return null;
            }

            // Get the IetEventData that contains the fundamental info for this message
            using (SharedMemory sharedMemory = new SharedMemory(sharedMemoryPointer, true))
            {
                IeEventData ieEventData = sharedMemory.ReadStructure(typeof(IeEventData)) as IeEventData;
                if (ieEventData == null)
                {
                    Diagnostic.TraceError(TraceCategory.WEB, null, null, string.Format("IETranslatorIpcMessageParser.Parse: Error reading IeEventData shared memory handle {0:X8}", ipcApplicationMessage.Data));
                    return null;
                }

                // construct the IE Translator message
                IETranslatorIpcMessage message = new IETranslatorIpcMessage();
                message.WindowHandle = windowHandle;     // unhooked hwnd (2.2.0 and beyond)
                // The document is stored as a boxed IntPtr rather than as an object reference.
                message.Document = (object)(IntPtr)ieEventData.Document;
                message.DocumentId = (uint)ieEventData.DocumentId;
                // TimeStamp is added to a fixed tick count and the sum is used as DateTime ticks,
                // which are 100-nanosecond units; a TimeStamp of 10,000,000 gives a date one
                // second after the date at the offset.
                message.Timestamp = new DateTime(621355968000000000 + (long)ieEventData.TimeStamp);

                // The message is returned from inside the using block, which still disposes the
                // SharedMemory once the return value has been built.
                return message;
            }
        }
    }
}
