namespace SessionLib
{

    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;
    using System.Threading;
    
    
    /// <summary>
    ///Event _DSessionEvents_EventProvider implementation
    ///</summary>		
    [System.CodeDom.Compiler.GeneratedCodeAttribute("tlbimp", "6.1.7601.17514")]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal sealed partial class _DSessionEvents_EventProvider : 
        global::SessionLib._DSessionEvents_Event, 
        System.IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;

        private ArrayList m_aEventSinkHelpers;

        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint pCP = null;
            Guid g = new Guid(new byte[] {
                        60,
                        181,
                        70,
                        4,
                        3,
                        76,
                        208,
                        17,
                        145,
                        120,
                        2,
                        96,
                        140,
                        106,
                        18,
                        239});
            m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            m_ConnectionPoint = pCP;
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_GotDRIFTMessage(global::SessionLib._DSessionEvents_GotDRIFTMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotDRIFTMessageDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotDRIFTMessage(global::SessionLib._DSessionEvents_GotDRIFTMessageEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotDRIFTMessageDelegate != null) 
                                        && helper.m_GotDRIFTMessageDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_GotData(global::SessionLib._DSessionEvents_GotDataEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotDataDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotData(global::SessionLib._DSessionEvents_GotDataEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotDataDelegate != null) 
                                        && helper.m_GotDataDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_GotDRIFTError(global::SessionLib._DSessionEvents_GotDRIFTErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotDRIFTErrorDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotDRIFTError(global::SessionLib._DSessionEvents_GotDRIFTErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotDRIFTErrorDelegate != null) 
                                        && helper.m_GotDRIFTErrorDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_GotTrapKey(global::SessionLib._DSessionEvents_GotTrapKeyEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotTrapKeyDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotTrapKey(global::SessionLib._DSessionEvents_GotTrapKeyEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotTrapKeyDelegate != null) 
                                        && helper.m_GotTrapKeyDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_GotTrapFunction(global::SessionLib._DSessionEvents_GotTrapFunctionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotTrapFunctionDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotTrapFunction(global::SessionLib._DSessionEvents_GotTrapFunctionEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotTrapFunctionDelegate != null) 
                                        && helper.m_GotTrapFunctionDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_GotResponse(global::SessionLib._DSessionEvents_GotResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_GotResponseDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_GotResponse(global::SessionLib._DSessionEvents_GotResponseEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_GotResponseDelegate != null) 
                                        && helper.m_GotResponseDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferCmdDone(global::SessionLib._DSessionEvents_FileTransferCmdDoneEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferCmdDoneDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferCmdDone(global::SessionLib._DSessionEvents_FileTransferCmdDoneEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferCmdDoneDelegate != null) 
                                        && helper.m_FileTransferCmdDoneDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferExeDone(global::SessionLib._DSessionEvents_FileTransferExeDoneEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferExeDoneDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferExeDone(global::SessionLib._DSessionEvents_FileTransferExeDoneEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferExeDoneDelegate != null) 
                                        && helper.m_FileTransferExeDoneDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferEnd(global::SessionLib._DSessionEvents_FileTransferEndEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferEndDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferEnd(global::SessionLib._DSessionEvents_FileTransferEndEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferEndDelegate != null) 
                                        && helper.m_FileTransferEndDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferError(global::SessionLib._DSessionEvents_FileTransferErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferErrorDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferError(global::SessionLib._DSessionEvents_FileTransferErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferErrorDelegate != null) 
                                        && helper.m_FileTransferErrorDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferProcessed(global::SessionLib._DSessionEvents_FileTransferProcessedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferProcessedDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferProcessed(global::SessionLib._DSessionEvents_FileTransferProcessedEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferProcessedDelegate != null) 
                                        && helper.m_FileTransferProcessedDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferRetries(global::SessionLib._DSessionEvents_FileTransferRetriesEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferRetriesDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferRetries(global::SessionLib._DSessionEvents_FileTransferRetriesEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferRetriesDelegate != null) 
                                        && helper.m_FileTransferRetriesDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferStart(global::SessionLib._DSessionEvents_FileTransferStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferStartDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferStart(global::SessionLib._DSessionEvents_FileTransferStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferStartDelegate != null) 
                                        && helper.m_FileTransferStartDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void add_FileTransferUnload(global::SessionLib._DSessionEvents_FileTransferUnloadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                global::SessionLib._DSessionEvents_SinkHelper helper = new global::SessionLib._DSessionEvents_SinkHelper();
                m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_FileTransferUnloadDelegate = handler;
                m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void remove_FileTransferUnload(global::SessionLib._DSessionEvents_FileTransferUnloadEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int cnt = m_aEventSinkHelpers.Count;
                    int index = 0;
                    if ((0 < cnt))
                    {
                        do 
                        {
                            global::SessionLib._DSessionEvents_SinkHelper helper = ((global::SessionLib._DSessionEvents_SinkHelper)(m_aEventSinkHelpers[index]));
                            if ((((helper.m_FileTransferUnloadDelegate != null) 
                                        && helper.m_FileTransferUnloadDelegate.Equals(handler))))
                            {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((cnt > 1))
                                {
                                    break;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                                break;
                            }
                            index = (index + 1);
                        }
                        while ((index < cnt));
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public _DSessionEvents_EventProvider(object connectionPointContainer)
        {
            m_ConnectionPointContainer = ((IConnectionPointContainer)(connectionPointContainer));
        }

        public void Dispose()
        {
            Cleanup();
            System.GC.SuppressFinalize(this);
        }
    }
}
