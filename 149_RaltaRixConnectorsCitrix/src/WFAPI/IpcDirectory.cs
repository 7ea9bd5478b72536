/*
 * Lets processes find and send data to each other over local IPC by identifier. Each instance
 * starts an LPC server named after the current process id and publishes that name with its
 * identifier in a shared GlobalObjectArray of 10 slots. SendData finds a peer's server name by a
 * case-insensitive identifier match while holding the array's lock. It caches one client per
 * identifier and sends without waiting for a reply. Incoming buffers arrive through DataReceived,
 * and Dispose frees the published slot and the server.
 */
using System;
using System.Collections.Generic;
using Torrovio.Interop;
using RaltaRix.Common.Utils;
using ProcLogger = System.Diagnostics.Process;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
    public class IpcDirectory : System.IDisposable
    {
        /// <summary>
        /// Formatted with the process id, so for example process 4312 gets IpcServer_4312 and each
        /// process gets one server name.
        /// </summary>
        private const string ENDPOINT_NAME = "IpcServer_{0}";
        private GlobalObjectArray mObjectArray;
        private IpcServer mIpcServer;
        private int mGlobalArrayIndex;
        private bool mDisposing;
        private IDictionary<string, Torrovio.Interop.IpcClient> mIpcDirectoryCache;

        public delegate void DataReceivedDelegate(byte[] data);

        public event DataReceivedDelegate DataReceived;

        public IpcDirectory(string identifier)
        {
            mIpcDirectoryCache = new Dictionary<string, IpcClient>();
            mIpcServer = new IpcServer(string.Format(ENDPOINT_NAME, ProcLogger.GetCurrentProcess().Id), IpcTransport.Lpc, string.Empty);
            mIpcServer.DataReceived += mIpcServer_DataReceived;

            IpcInformation information = new IpcInformation();
            information.Identifier = identifier;
            information.IpcServerName = string.Format(ENDPOINT_NAME, ProcLogger.GetCurrentProcess().Id);
            mObjectArray = new GlobalObjectArray(typeof(IpcInformation), 10);
            // Records which slot was taken so that Dispose can release it.
            mObjectArray.SetDataFirstAvailable(information, out mGlobalArrayIndex);
        }

        /// <summary>
        /// Calls Dispose from the finalizer, so the shared slot is released even when the owner
        /// never disposes the object.
        /// </summary>
        ~IpcDirectory()
        {
            Dispose();
        }

        public void Start() 
        { 
            mIpcServer.CreateQueue();
        }

        public object GetObjectFromBuffer(Type type, byte[] buffer)
        {
            return IpcClient.CopyDataToObject(type, buffer);
        }

        /// <summary>
        /// Does nothing after Dispose and nothing when no slot matches. A match found in the scan
        /// is cached under the stored Identifier, and when several slots match, the last one
        /// scanned is used.
        /// </summary>
        public void SendData(byte[] data, string identifier)
        {
            IpcClient client = null;
            if (mDisposing == true)
                return;

            //check local cache to see if we should create a client
            if (mIpcDirectoryCache.ContainsKey(identifier))
                client = mIpcDirectoryCache[identifier];
            else
            {
                mObjectArray.Lock();
                try
                {
                    for (int i = 0; i < mObjectArray.Length; i++)
                    {
                        int elementIndex;
                        if (mObjectArray.IsInUse(i, out elementIndex) == true)
                        {
                            object dataResult;
                            bool success = mObjectArray.GetData(i, out dataResult);
                            if (success == true)
                            {
                                //cast to get data and compare the identifier string for match
                                IpcInformation info = (IpcInformation)dataResult;
                                if (String.Compare(identifier, info.Identifier, true) == 0)
                                {
                                    //create an Ipc client and cache it
                                    client = new IpcClient(info.IpcServerName, IpcTransport.Lpc, string.Empty);
                                    mIpcDirectoryCache[info.Identifier] = client;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    mObjectArray.Unlock();
                }
            }

            if (client != null)
                client.Send(data, null);   // no response needed
        }



        /// <summary>
        /// Turns the object into a byte buffer with IpcClient.GetBufferForObject and sends it the
        /// same way as raw data.
        /// </summary>
        public void SendData(object data, string identifier)
        {
            byte[] byteData = IpcClient.GetBufferForObject(data, true);
            SendData(byteData, identifier);
        }


        private void FireDataReceived(byte[] data) 
        {
            if (DataReceived != null)
                DataReceived(data);
        }

        /// <summary>
        /// Passes on only the message buffer; the name, messageLength and answer buffer are
        /// ignored.
        /// </summary>
        void mIpcServer_DataReceived(string name, byte[] messageBuffer, uint messageLength, byte[] answerBuffer, uint answerLength)
        {
            FireDataReceived(messageBuffer);
        }

        public void Dispose()
        {
            // mDisposing makes repeated calls, including the finalizer's, do nothing, and it also
            // stops SendData.
            if (mDisposing == true)
                return;

            mDisposing = true;

            if (mObjectArray != null)
            {
                mObjectArray.ReleaseElement(mGlobalArrayIndex);
                mObjectArray.Dispose();
            }

            if (mIpcServer != null)
                mIpcServer.Dispose();

        }   
        
    }
}
