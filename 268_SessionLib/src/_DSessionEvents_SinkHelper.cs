using System.Runtime.InteropServices;

namespace SessionLib
{
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DSessionEvents_SinkHelper : _DSessionEvents
    {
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
        public int m_dwCookie;
        public void GotDRIFTMessage(ref short A_1, ref short A_2)
        {
            if (m_GotDRIFTMessageDelegate != null)
            {
                m_GotDRIFTMessageDelegate(ref A_1, ref A_2);
                return;
            }
        }

        public void GotData(ref short A_1, ref int A_2)
        {
            if (m_GotDataDelegate != null)
            {
                m_GotDataDelegate(ref A_1, ref A_2);
                return;
            }
        }

        public void GotDRIFTError(ref int A_1, ref string A_2)
        {
            if (m_GotDRIFTErrorDelegate != null)
            {
                m_GotDRIFTErrorDelegate(ref A_1, ref A_2);
                return;
            }
        }

        public void GotTrapKey(ref int A_1, ref short A_2, ref short A_3)
        {
            if (m_GotTrapKeyDelegate != null)
            {
                m_GotTrapKeyDelegate(ref A_1, ref A_2, ref A_3);
                return;
            }
        }

        public void GotTrapFunction(ref int A_1, ref short A_2, ref short A_3)
        {
            if (m_GotTrapFunctionDelegate != null)
            {
                m_GotTrapFunctionDelegate(ref A_1, ref A_2, ref A_3);
                return;
            }
        }

        public void GotResponse(ref short A_1, ref short A_2, ref int A_3, ref short A_4)
        {
            if (m_GotResponseDelegate != null)
            {
                m_GotResponseDelegate(ref A_1, ref A_2, ref A_3, ref A_4);
                return;
            }
        }

        public void FileTransferCmdDone(ref int A_1, ref string A_2)
        {
            if (m_FileTransferCmdDoneDelegate != null)
            {
                m_FileTransferCmdDoneDelegate(ref A_1, ref A_2);
                return;
            }
        }

        public void FileTransferExeDone()
        {
            if (m_FileTransferExeDoneDelegate != null)
            {
                m_FileTransferExeDoneDelegate();
                return;
            }
        }

        public void FileTransferEnd(ref string A_1, ref short A_2)
        {
            if (m_FileTransferEndDelegate != null)
            {
                m_FileTransferEndDelegate(ref A_1, ref A_2);
                return;
            }
        }

        public void FileTransferError(ref string A_1)
        {
            if (m_FileTransferErrorDelegate != null)
            {
                m_FileTransferErrorDelegate(ref A_1);
                return;
            }
        }

        public void FileTransferProcessed(ref int A_1)
        {
            if (m_FileTransferProcessedDelegate != null)
            {
                m_FileTransferProcessedDelegate(ref A_1);
                return;
            }
        }

        public void FileTransferRetries(ref short A_1)
        {
            if (m_FileTransferRetriesDelegate != null)
            {
                m_FileTransferRetriesDelegate(ref A_1);
                return;
            }
        }

        public void FileTransferStart(ref string A_1, ref int A_2)
        {
            if (m_FileTransferStartDelegate != null)
            {
                m_FileTransferStartDelegate(ref A_1, ref A_2);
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

        internal _DSessionEvents_SinkHelper()
        {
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
