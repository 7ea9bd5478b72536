/*
 * Receives session events through the _DSessionEvents interface and hands each one to the delegate
 * stored in the public field of the same event name. Other code fills those fields after
 * construction. When a field is null, its method returns at once: the event is dropped and its ref
 * arguments come back unchanged. Every argument is passed by ref to the delegate, so a handler can
 * change values that the caller reads back after the call. m_dwCookie is kept next to the
 * delegates, but this class only ever sets it to zero.
 */
using System.Runtime.InteropServices;

namespace SessionLib
{
    /// <summary>
    /// ClassInterfaceType.None exposes no class interface to COM, so callers reach this object only
    /// through _DSessionEvents. FHidden marks the type as hidden in type library browsers.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DSessionEvents_SinkHelper : _DSessionEvents
    {
        /// <summary>
        /// Each delegate field belongs to one interface method. Assigning or combining a handler
        /// here is the only way to make that method do anything, and setting the field back to null
        /// silences the event again.
        /// </summary>
        public _DSessionEvents_GotDRIFTMessageEventHandler m_GotDRIFTMessageDelegate;
        public _DSessionEvents_GotDataEventHandler m_GotDataDelegate;
        public _DSessionEvents_GotDRIFTErrorEventHandler m_GotDRIFTErrorDelegate;
        public _DSessionEvents_GotTrapKeyEventHandler m_GotTrapKeyDelegate;
        public _DSessionEvents_GotTrapFunctionEventHandler m_GotTrapFunctionDelegate;
        public _DSessionEvents_GotResponseEventHandler m_GotResponseDelegate;
        public _DSessionEvents_FileTransferCmdDoneEventHandler m_FileTransferCmdDoneDelegate;
        public _DSessionEvents_FileTransferExeDoneEventHandler m_FileTransferExeDoneDelegate;
        public _DSessionEvents_FileTransferEndEventHandler m_FileTransferEndDelegate;
        public _DSessionEvents_FileTransferErrorEventHandler m_FileTransferErrorDelegate;
        public _DSessionEvents_FileTransferProcessedEventHandler m_FileTransferProcessedDelegate;
        public _DSessionEvents_FileTransferRetriesEventHandler m_FileTransferRetriesDelegate;
        public _DSessionEvents_FileTransferStartEventHandler m_FileTransferStartDelegate;
        public _DSessionEvents_FileTransferUnloadEventHandler m_FileTransferUnloadDelegate;
        /// <summary>
        /// Set to 0 by the constructor; nothing in this class reads or changes it after that.
        /// </summary>
        public int m_dwCookie;
        public void GotDRIFTMessage(ref short message, ref short response)
        {
            if (m_GotDRIFTMessageDelegate != null)
            {
                // Because message and response go by ref, the handler can write a reply into
                // response and the caller sees it once this call returns. If several handlers are
                // combined, each one sees the values left by the one before it.
                m_GotDRIFTMessageDelegate(ref message, ref response);
                return;
            }
        }

        public void GotData(ref short ack, ref int extraInfo)
        {
            if (m_GotDataDelegate != null)
            {
                m_GotDataDelegate(ref ack, ref extraInfo);
                return;
            }
        }

        public void GotDRIFTError(ref int errorId, ref string errorMsg)
        {
            if (m_GotDRIFTErrorDelegate != null)
            {
                // errorMsg is also passed by ref, so a handler may replace the string the caller
                // gets back.
                m_GotDRIFTErrorDelegate(ref errorId, ref errorMsg);
                return;
            }
        }

        public void GotTrapKey(ref int trapKey, ref short keyboard, ref short trapKeyMasked)
        {
            if (m_GotTrapKeyDelegate != null)
            {
                m_GotTrapKeyDelegate(ref trapKey, ref keyboard, ref trapKeyMasked);
                return;
            }
        }

        public void GotTrapFunction(ref int trapFunction, ref short keyboard, ref short trapKeyMasked)
        {
            if (m_GotTrapFunctionDelegate != null)
            {
                m_GotTrapFunctionDelegate(ref trapFunction, ref keyboard, ref trapKeyMasked);
                return;
            }
        }

        /// <summary>
        /// All four response values travel by ref, so with no handler they stay exactly as the
        /// caller supplied them.
        /// </summary>
        public void GotResponse(ref short responseType, ref short blockNumber, ref int responseTime, ref short blockSize)
        {
            if (m_GotResponseDelegate != null)
            {
                m_GotResponseDelegate(ref responseType, ref blockNumber, ref responseTime, ref blockSize);
                return;
            }
        }

        public void FileTransferCmdDone(ref int ftpCommand, ref string ftpResult)
        {
            if (m_FileTransferCmdDoneDelegate != null)
            {
                m_FileTransferCmdDoneDelegate(ref ftpCommand, ref ftpResult);
                return;
            }
        }

        /// <summary>
        /// Takes no arguments, so this method and FileTransferUnload only signal that the step
        /// happened.
        /// </summary>
        public void FileTransferExeDone()
        {
            if (m_FileTransferExeDoneDelegate != null)
            {
                m_FileTransferExeDoneDelegate();
                return;
            }
        }

        public void FileTransferEnd(ref string fileName, ref short result)
        {
            if (m_FileTransferEndDelegate != null)
            {
                m_FileTransferEndDelegate(ref fileName, ref result);
                return;
            }
        }

        public void FileTransferError(ref string errMessage)
        {
            if (m_FileTransferErrorDelegate != null)
            {
                m_FileTransferErrorDelegate(ref errMessage);
                return;
            }
        }

        public void FileTransferProcessed(ref int bytesProcessed)
        {
            if (m_FileTransferProcessedDelegate != null)
            {
                m_FileTransferProcessedDelegate(ref bytesProcessed);
                return;
            }
        }

        public void FileTransferRetries(ref short retries)
        {
            if (m_FileTransferRetriesDelegate != null)
            {
                m_FileTransferRetriesDelegate(ref retries);
                return;
            }
        }

        public void FileTransferStart(ref string fileName, ref int fileSize)
        {
            if (m_FileTransferStartDelegate != null)
            {
                m_FileTransferStartDelegate(ref fileName, ref fileSize);
                return;
            }
        }

        public void FileTransferUnload()
        {
            if (m_FileTransferUnloadDelegate != null)
            {
                m_FileTransferUnloadDelegate();
                return;
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create the helper and then attach delegates
        /// through its public fields.
        /// </summary>
        internal _DSessionEvents_SinkHelper()
        {
            // Every field is reset here, so a new helper forwards nothing until a delegate is
            // assigned.
            m_dwCookie = 0;
            m_GotDRIFTMessageDelegate = null;
            m_GotDataDelegate = null;
            m_GotDRIFTErrorDelegate = null;
            m_GotTrapKeyDelegate = null;
            m_GotTrapFunctionDelegate = null;
            m_GotResponseDelegate = null;
            m_FileTransferCmdDoneDelegate = null;
            m_FileTransferExeDoneDelegate = null;
            m_FileTransferEndDelegate = null;
            m_FileTransferErrorDelegate = null;
            m_FileTransferProcessedDelegate = null;
            m_FileTransferRetriesDelegate = null;
            m_FileTransferStartDelegate = null;
            m_FileTransferUnloadDelegate = null;
        }
    }
}
