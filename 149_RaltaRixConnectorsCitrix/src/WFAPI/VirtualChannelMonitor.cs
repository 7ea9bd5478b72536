/*
 * Watches one virtual channel for a single context: a background polling thread reads messages,
 * sends acknowledgements, and routes each message either to this context or, via the IPC
 * directory, to the instance whose unique id it carries. Messages of type 3 are handed through a
 * named queue to a separate invoke thread, so the polling thread is never blocked while the
 * context message handler stores and reassembles them. Outgoing data goes through the same
 * handler, which was given this monitor as its IMessageChunker, and reaches the channel through
 * SendChunkedMessage. Call StartTimer to begin polling and StopTimer to shut down; the constructor
 * already starts the IPC listener.
 */
using System;
using System.Diagnostics;
using System.Threading;
using RaltaRix.Connectors.Citrix.Threading;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using Torrovio.RaltaRix;

using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
	public class VirtualChannelMonitor : IMessageChunker
	{
		
		/// <summary>
		/// Read again on every poll and write, so a change made while monitoring takes effect from
		/// the next read.
		/// </summary>
		private String mVirtualChannelName = "CTXOPSP";
		private const String INVOKE_QUEUE_NAME = "InvokeQueue";
		private const String CLASS_NAME = "VirtualChannelMonitor";

		/// <summary>
		/// Read timeout in milliseconds for each poll, so the loop checks its stop flag at least
		/// this often.
		/// </summary>
		private int mShortTimeOut = 3000;

		private int mSessionId;
		private String mApplicationName;

		private bool mMonitoring;

		private Thread mPollingThread;
		/// <summary>
		/// Cleared by StopTimer, or by the loop itself when the session is gone; the loop tests it
		/// once per iteration.
		/// </summary>
		private bool mPollingThreadKeepRunning = true;
		private System.Threading.Timer mTimer;
		private ContextMessageHandler mContextMessageHandler;

		private InvokeThread mInvokeThread;
		private CitrixContextData mContextData;

		public delegate bool DataReceiveHandler(VDAPI.CONTEXTMSG m, bool compressed, String uniqueId);
		public event DataReceiveHandler MessageReceived;
        public event EventHandler VirtualChannelConnectionRestored;

		private IpcDirectory mIpcDirectory;
        /// <summary>
        /// Set for every handled message and cleared once the ack is written; both the polling
        /// thread and the IPC callback touch it.
        /// </summary>
        private bool mPendingAck = false;
        private ISyncEvent mMessageChunkReceived;

        public VirtualChannelMonitor(ISerializerService serializerService, CitrixContextData contextData, ISyncEvent messageChunkReceived)
		{
			mContextData = contextData;
            mMessageChunkReceived = messageChunkReceived;

			mContextMessageHandler = new ContextMessageHandler(serializerService, this);
			mContextMessageHandler.MessageReceived += this.OnContextMessageHandlerMessageReceived;

			// Server 0 and session -1 match WF_CURRENT_SERVER_HANDLE and WF_CURRENT_SESSION in
			// WFAPIInteropBase; a null result leaves the name null and the session id 0.
			Object o = WFAPIX.CTXQuerySessionString(0, -1, WFAPIInteropBase.WF_INFO_CLASS.WFApplicationName);
			if (o != null)
			{
				mApplicationName = (String)o;
			}

			o = WFAPIX.CTXQuerySessionString(0, -1, WFAPIInteropBase.WF_INFO_CLASS.WFSessionId);
			if (o != null)
			{
				mSessionId = (int)o;
			}
			
			// The directory is keyed by this context's unique id so that other monitors can
			// forward messages meant for it.
			mIpcDirectory = new IpcDirectory(mContextData.UniqueId);
			mIpcDirectory.DataReceived += new IpcDirectory.DataReceivedDelegate(OnDataReceivedFromOtherServer);
			mIpcDirectory.Start();
		}

		public string ContextName 
		{
			get { return mContextData.Name; }
		}

		public string ContextUniqueId
		{
			get { return mContextData.UniqueId; }
		}

		public String ApplicationName 
		{
			get { return mApplicationName; }
		}

		public int SessionId 
		{
			get { return mSessionId; }
		}

		public String VirtualChannelName
		{
			get { return mVirtualChannelName; }
			set { mVirtualChannelName = value; }
		}

		/// <summary>
		/// Returns whether we are currently monitoring for messages on the virtual channel
		/// </summary>
		public bool IsMonitoring 
		{
			get { return mMonitoring; }
		}
		/// <summary>
		/// Gets or sets the message chunk received.
		/// </summary>
		/// <value>The message chunk received.</value>
        public ISyncEvent MessageChunkReceived 
        {
            get { return mMessageChunkReceived; }
            set { this.mMessageChunkReceived = value; }
        }

		/// <summary>
		/// Polling loop body: send any owed ack, read with a timeout, then route a received message
		/// by its unique id prefix. The Stopwatch serves as a "channel lost" flag between an Error
		/// read and the next good read.
		/// </summary>
		private void ReadDataChannelThread()
		{
			string callerName = string.Format("{0}: {1}.{2}", mContextData.Name, CLASS_NAME, "ReadDataChannelThread");
			
			Stopwatch watchdog = new Stopwatch();
			while (mPollingThreadKeepRunning)
			{
				try
                {
                    // Leaving the session clears the run flag, so the continue ends the loop and
                    // the thread exits.
                    if (!WFAPIX.IsInSession())
                    {
                        Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, callerName + ": WFAPIX.IsInSession returned false.  Exiting ReadDataChannelThread");
                        mPollingThreadKeepRunning = false;
                        continue;
                    }

					//before we trying reading from the channel, check and see whether need to send acks for any previous messages
					SendPendingAcks();

					//poll the channel
					VDAPI.OPSPMSG msg = new VDAPI.OPSPMSG();
					VDAPI.MessageReturnType ret = WFAPIX.ReadDataChannel(mContextData.Name, mVirtualChannelName, mShortTimeOut, ref msg);

					if (ret == VDAPI.MessageReturnType.Success || ret == VDAPI.MessageReturnType.NoMessage)
					{
						// A running watchdog means an earlier read failed; the first Success or
						// NoMessage after that resets it and raises
						// VirtualChannelConnectionRestored exactly once.
						if (watchdog.IsRunning)
						{
							watchdog.Stop();
							watchdog.Reset();
							//raise ConnectionRestored event becuase we were able to communicate on the virtual channel again
							if (VirtualChannelConnectionRestored != null)
								VirtualChannelConnectionRestored(this, EventArgs.Empty);
						}
					}
					if (ret == VDAPI.MessageReturnType.Success)
					{
                        // Only the first N characters are compared, N being the length of this
                        // context's id; for a 36-character id, the first 36 characters of the
                        // message id decide the routing.
                        string guidStr = VDAPI.ArrayToString(msg.UniqueId).Substring(0, mContextData.UniqueId.Length);
                        Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, callerName + " Received message directed at ContextId " + guidStr);
                        // Messages for another context are not acked here; the receiving instance
                        // acks them in OnDataReceivedFromOtherServer.
                        if (guidStr == mContextData.UniqueId)
                            HandleNewMessage(msg);
                        else
                            mIpcDirectory.SendData(msg, guidStr);

					}
					else if (ret == VDAPI.MessageReturnType.Error)
					{
						// Logs the loss and starts the watchdog only on the first consecutive
						// Error, so repeated failures log just the status line below.
						if (!watchdog.IsRunning)
						{
							Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, callerName + ": Ability to read from virtual channel lost");
							watchdog.Start();
						}
				
						Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, callerName + ": ReadDataChannel returned status Error.  Log should contain messages above this one with more information");

						// Pauses 500 ms after a failed read so that a broken channel is not
						// retried in a tight loop.
						Thread.Sleep(500);
					}
					else if (ret == VDAPI.MessageReturnType.Running)
					{
					}
				}
				catch (Exception e)
				{
					// Any exception is published and polling goes on with the next iteration; only
					// the run flag ends the loop.
					Diagnostic.PublishException(e);
				}
				finally { }
			}
		}

		/// <summary>
		/// Sets the ack flag for every message handled, including types that are not queued for the
		/// invoke thread.
		/// </summary>
		private void HandleNewMessage(VDAPI.OPSPMSG msg)
		{
			// Send the Invoke message to a thread - otherwise the ReadDataChannelThread 
			// will be blocked waiting for the VDI Asyn message to be returned from the client
			if (msg.uMType == 3)
			{
				Object o = msg;
				QueueManager.Send(INVOKE_QUEUE_NAME, o);
			}

			mPendingAck = true;
		}

        /// <summary>
        /// Writes an ack-only message with one-byte placeholder payload and id arrays, then clears
        /// the flag. Several messages handled before the next call still yield a single ack.
        /// </summary>
        private void SendPendingAcks()
        {
            if (mPendingAck)
            {
                WFAPIX.WriteDataChannel(mContextData.Name, mSessionId, mVirtualChannelName, false,
                    new byte[1], new byte[1], VDAPI.INTERNALMSGTYPE.ACK_ONLY_MSG, VDAPI.OPSPMSGTYPE.OPSP_TYPE_END, 1, 1, new CitrixMessageData(0, null, null, "Ack", false));
                mPendingAck = false;
            }
        }

		#region Invoke thread
		/// <summary>
		/// Runs on the invoke thread for each item drained from the queue; it unboxes the message
		/// and stores it under this context's id, and exceptions are published rather than allowed
		/// to end the thread.
		/// </summary>
		private void OnMethodInvokeReceived(object sender, MessageReceivedEventArgs e)
		{
			try
			{
				if(e.Content != null)
				{
					VDAPI.OPSPMSG msg = (VDAPI.OPSPMSG)e.Content;

				    System.DateTime start = DateTime.Now;
				    mContextMessageHandler.StoreData(msg, System.IntPtr.Zero, mContextData.UniqueId);
				}
				else
					Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": VirtualChannelMonitor: Null value passed in instead of boxed OPSPMSG struct");
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
			}
		}

		/// <summary>
		/// Consumer thread for the invoke queue, which it creates itself in Run; every dequeued
		/// item is passed to the delegate given to the constructor.
		/// </summary>
		internal class InvokeThread : BaseThread
		{
			private event MessageReceivedEventHandler ReceiveEvent;
			private string mContextName;
			private IQueue mQueue;

			public string ContextName
			{
				get { return mContextName; }
				set { mContextName = value; }
			}
	
			public InvokeThread(MessageReceivedEventHandler receiveDelegate)
				: base(INVOKE_QUEUE_NAME + ":" + "InvokeThread")
			{
				this.ReceiveEvent += receiveDelegate;
			}

			protected override void Run() 
			{
				// The queue is created on this thread when Run starts, and StopTimer closes it by
				// the same name.
				mQueue = QueueManager.CreateQueue(INVOKE_QUEUE_NAME, 10, this);

				WaitHandle[] events = new WaitHandle[] { this.TerminateEvent, mQueue.MessageReceivedEvent };

				while (this.Running) 
				{
					// Waits up to 5 seconds; index 1 means the queue signalled, while the timeout
					// and the terminate event (index 0) fall through so that Running is checked
					// again.
					int index = WaitHandle.WaitAny(events, 5000, true);
					switch (index) 
					{
						case WaitHandle.WaitTimeout :
							break;
						case 1 :
							// Message Pending in Q, read pending msgs
							object content;
							// Drains the queue until Receive returns null, so several messages
							// behind one signal are all delivered.
							do 
							{
								content = mQueue.Receive();
								if (content != null && this.ReceiveEvent != null)
									ReceiveEvent(this, new MessageReceivedEventArgs(content));
							} while (content != null);
							break;
						default :
							break;
					}
				}
			}
		}

		#endregion


		/// <summary>
		/// Handles a message forwarded by another instance and acks it at once instead of waiting
		/// for the next poll.
		/// </summary>
		private void OnDataReceivedFromOtherServer(byte[] data)
        {
            HandleNewMessage((VDAPI.OPSPMSG)mIpcDirectory.GetObjectFromBuffer(typeof(VDAPI.OPSPMSG), data));          
            SendPendingAcks();
        }

		/// <summary>
		/// Disposes the IPC directory first, so no forwarded messages arrive during shutdown, then
		/// stops the polling thread and closes the invoke queue.
		/// </summary>
		public void StopTimer() 		
		{
            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": VirtualChannelMonitor stopping");
			

            mIpcDirectory.Dispose();
            mMonitoring = false;
			if (mTimer != null) 
			{
				mTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				mTimer.Dispose();
				mTimer = null;
			}

			if (mPollingThread != null) 
			{
				mPollingThreadKeepRunning = false;
				// 4000 ms covers a full read timeout plus the error sleep (3000 + 500 = 3500 ms),
				// so a thread that is still running normally reaches its flag check within the
				// join.
				mPollingThread.Join(4000);
				mPollingThread = null;
			}

			if (mInvokeThread != null)
			{
				QueueManager.CloseQueue(INVOKE_QUEUE_NAME);
				mInvokeThread = null;
			}

			Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": VirtualChannelMonitor stopped");
		}

		/// <summary>
		/// Starts the invoke consumer before the polling producer and sets IsMonitoring only after
		/// both threads have been started.
		/// </summary>
		public void StartTimer() 		
		{
			mInvokeThread = new InvokeThread(new MessageReceivedEventHandler(this.OnMethodInvokeReceived));
			mInvokeThread.ContextName = mContextData.Name;
			mInvokeThread.Start();

			mPollingThread = new Thread(new ThreadStart(this.ReadDataChannelThread));
			// As a background thread, the poller does not keep the process alive if StopTimer is
			// never called.
			mPollingThread.IsBackground = true;
			mPollingThread.Start();

			mMonitoring = true;
		}

		/// <summary>
		/// Hands the payload to the context message handler, which splits it into chunks.
		/// </summary>
		public void SendMessage(byte[] data, VDAPI.INTERNALMSGTYPE type, CitrixMessageData citrixMessageData) 
		{
			mContextMessageHandler.ChunkMessage(data, type, citrixMessageData);
		}

		/// <summary>
		/// Writes a single chunk tagged with this context's unique id, so that the peer can route
		/// any reply back by the same prefix comparison.
		/// </summary>
		public void SendChunkedMessage(byte[] data, VDAPI.INTERNALMSGTYPE internalMsgType, VDAPI.OPSPMSGTYPE opspMsgType, CitrixMessageData citrixMessageData)
		{
			byte[] uniqueId = VDAPI.StringToArray(mContextData.UniqueId);

			WFAPIX.WriteDataChannel(mContextData.Name, mSessionId, mVirtualChannelName, false, data, uniqueId,
				internalMsgType, opspMsgType, 1, 1, citrixMessageData);
		}

		#region ContextMessageHandler Event handling
		/// <summary>
		/// Relays a message the handler has finished assembling to subscribers of MessageReceived.
		/// </summary>
		private void OnContextMessageHandlerMessageReceived(ContextMessageArgs args)
        {
			if (MessageReceived != null)
				MessageReceived(args.Message, args.Compressed, args.UniqueId);
        }
		#endregion
	}
}
