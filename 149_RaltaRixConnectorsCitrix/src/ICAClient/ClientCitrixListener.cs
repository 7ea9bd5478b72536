using System;
using System.Runtime.InteropServices;
using System.Text;
using RaltaRix.Connectors.Citrix.WFAPI;
using RaltaRix.Diagnostics;
using RaltaRix.Runtime;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using Message = System.Windows.Forms.Message;

namespace RaltaRix.Connectors.Citrix.ICAClient
{
	/// <summary>
	/// Client side of the Citrix connection, the twin of <see cref="CitrixPresentationServer.ServerCitrixListener"/>: it starts
	/// the Citrix client from the connector form a <see cref="CitrixConnectorThread"/> hosts (the local runtime in run-local
	/// mode). The client's virtual channel driver announces itself to that form (<see cref="VDAPI.wmVCDriverConnect"/>, its
	/// process id the WParam); from then on the context's messages go to the driver, and come from it, through the IPC
	/// directory, where this listener stands under the context's unique id.
	/// </summary>
	[Service(typeof(IClientListener), ServiceType.Transient, SupportedContainers.Client | SupportedContainers.Application | SupportedContainers.Server)]
	public class ClientCitrixListener : IClientListener, IMessageChunker
	{
		private IServiceProvider mProvider;
		private ISerializerService mSerializerService;
		private ContextMessageHandler mMessageHandler;
		private CitrixConnectorThread mConnectorThread;
		private int mDriverConnectMessage;
		private IpcDirectory mIpcDirectory;
		private string mDriverId;

		public event EventHandler<CitrixMessageEventArgs> ContextRequestReceived;
		public event EventHandler<CitrixMessageEventArgs> ContextResponseReceived;
		public event EventHandler<CitrixMessageEventArgs> ShutdownRequestReceived;
		public event EventHandler AdapterClosed;

		public CitrixContextData ContextData { get; private set; }

		public string ProjectPath { get; set; }

		public bool IsClient => true;

		/// <summary>
		/// Whether the client's driver has connected.
		/// </summary>
		public bool IsAlive => mDriverId != null;

		/// <summary>
		/// Whether the server's runtime has asked for the context's connection and had it.
		/// </summary>
		public bool IsConnected { get; private set; }

		public bool ReceivingMessage { get; set; }

		public ISyncEvent MessageChunkReceived { get; set; }

		/// <summary>
		/// Set once this runtime serves the server's requests; the connection is answered after it.
		/// </summary>
		public ISyncEvent CitrixRuntimeReady { get; set; }

		string IMessageChunker.ContextName => ContextData.Name;

		string IMessageChunker.ContextUniqueId => ContextData.UniqueId;

		public void Initialize(CitrixContextData data, IServiceProvider provider)
		{
			ContextData = data ?? throw new ArgumentNullException(nameof(data));
			mProvider = provider ?? throw new ArgumentNullException(nameof(provider));

			var syncEventFactory = mProvider.GetService<ISyncEventFactory>();
			mSerializerService = mProvider.GetService<ISerializerService>();
			MessageChunkReceived = syncEventFactory.CreateAutoResetEvent(false);
			CitrixRuntimeReady = syncEventFactory.CreateManualResetEvent(false);
			mMessageHandler = new ContextMessageHandler(mSerializerService, this);
			mMessageHandler.MessageReceived += args => OnMessageReceived(args.Message, args.Compressed, args.UniqueId);
		}

		/// <summary>
		/// Starts the Citrix client; false, with the reason logged, when it could not be started.
		/// </summary>
		public bool Start()
		{
			Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{ContextData.Name}: Starting client listener");

			mConnectorThread = new CitrixConnectorThread(ContextData.Name, this);
			mConnectorThread.Start();
			var connector = mConnectorThread.WindowsMessageQueue;
			mDriverConnectMessage = (int)VDAPI.wmVCDriverConnect;
			connector.MessageReceived += OnWindowMessage;

			// on the form's thread, which owns its window
			string error = (string)connector.Invoke(new Func<string>(() => connector.ConnectHost(ContextData, mProvider)));
			if (!string.IsNullOrEmpty(error))
			{
				Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{ContextData.Name}: {error}");
				return false;
			}
			return true;
		}

		public bool Stop(bool force)
		{
			Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{ContextData.Name}: Stopping client listener");

			mConnectorThread?.Stop(force);
			mIpcDirectory?.Dispose();
			return true;
		}

		/// <summary>
		/// Creates the connector form: the one that starts the local runtime in run-local mode, else the one that launches the
		/// Citrix ICA client.
		/// </summary>
		public ConnectorBase CreateConnector()
		{
			return ContextData.CitrixRunLocal ? new RunLocalConnector() : new CitrixConnector();
		}

		/// <summary>
		/// The client's driver has connected: its messages come to this listener's IPC endpoint, this listener's go to its.
		/// </summary>
		public void HandleDriverConnectMsg(Message message)
		{
			mDriverId = message.WParam.ToInt32().ToString();
			if (mIpcDirectory == null)
			{
				mIpcDirectory = new IpcDirectory(ContextData.UniqueId);
				mIpcDirectory.DataReceived += data => mMessageHandler.StoreData(
					(VDAPI.OPSPMSG)mIpcDirectory.GetObjectFromBuffer(typeof(VDAPI.OPSPMSG), data), IntPtr.Zero, ContextData.UniqueId);
				mIpcDirectory.Start();
			}

			Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{ContextData.Name}: Virtual channel driver {mDriverId} connected");
		}

		public bool SendMessage(CitrixMessageData citrixMessageData)
		{
			if (mDriverId == null)
			{
				return false;
			}

			var contextMessage = new VDAPI.CONTEXTMSG
			{
				uType = (ulong)citrixMessageData.MessageProtocol,
				wParam = citrixMessageData.TransactionId,
				lParam = citrixMessageData.MessageContents,
			};
			mMessageHandler.ChunkMessage(Encoding.UTF8.GetBytes(mSerializerService.Serialize(contextMessage)), VDAPI.INTERNALMSGTYPE.CONTEXTMSG, citrixMessageData);
			return true;
		}

		public bool SendPingRequest()
		{
			return SendMessage(new CitrixMessageData((int)VDAPI.wmVCPingRequest, null, null, "PingRequest"));
		}

		void IMessageChunker.SendChunkedMessage(byte[] data, VDAPI.INTERNALMSGTYPE internalMsgType, VDAPI.OPSPMSGTYPE opspMsgType, CitrixMessageData citrixMessageData)
		{
			var message = new VDAPI.OPSPMSG
			{
				uSign = VDAPI.VC_OPSP_SIGNATURE,
				uType = (int)opspMsgType,
				uMType = (int)internalMsgType,
				uMessageLen = data.Length,
				IsCompressed = citrixMessageData.IsCompressed,
				Message = (byte[])WFAPIX.ResizeArray(data, VDAPI.GetArraySize(typeof(VDAPI.OPSPMSG), "Message")),
				UniqueId = (byte[])WFAPIX.ResizeArray(VDAPI.StringToArray(ContextData.UniqueId), VDAPI.GetArraySize(typeof(VDAPI.OPSPMSG), "UniqueId")),
			};
			message.uLen = Marshal.SizeOf(message);
			mIpcDirectory.SendData(message, mDriverId);
		}

		private bool OnWindowMessage(IRuntimeContext context, ref Message message)
		{
			if (message.Msg != mDriverConnectMessage || mDriverConnectMessage == 0)
			{
				return false;
			}

			HandleDriverConnectMsg(message);
			return true;
		}

		/// <summary>
		/// A message of the server's runtime: a ping is answered, its connection request is answered once this runtime is
		/// ready, its requests, responses and shutdown go to the listener's subscribers.
		/// </summary>
		private void OnMessageReceived(VDAPI.CONTEXTMSG contextMessage, bool compressed, string uniqueId)
		{
			if (contextMessage.uType == VDAPI.wmVCPingRequest)
			{
				SendMessage(new CitrixMessageData((int)VDAPI.wmVCPingResponse, null, null, "PingResponse"));
				return;
			}

			var args = new CitrixMessageEventArgs(VDAPI.ConvertToMessage(contextMessage), compressed, uniqueId);
			switch ((int)contextMessage.uType)
			{
				case ContextProtocol.WM_OS_CONTEXT_CONNECT_REQUEST:
					CitrixRuntimeReady.Wait();
					IsConnected = SendMessage(new CitrixMessageData(ContextProtocol.WM_OS_CONTEXT_CONNECT_RESPONSE, null, null, "ContextConnectResponse"));
					break;
				case ContextProtocol.WM_OS_CONTEXT_REQUEST:
					ContextRequestReceived?.Invoke(this, args);
					break;
				case ContextProtocol.WM_OS_CONTEXT_RESPONSE:
					ContextResponseReceived?.Invoke(this, args);
					break;
				case ContextProtocol.WM_OS_QUIT_NOTIFICATION:
					ShutdownRequestReceived?.Invoke(this, args);
					break;
			}
		}
	}
}
