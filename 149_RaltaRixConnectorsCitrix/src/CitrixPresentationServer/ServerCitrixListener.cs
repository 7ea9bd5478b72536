/*
 * Runs the server end of a virtual-channel link to a Citrix client. Initialize stores the context
 * data and resolves a serializer and a sync-event factory. Start then builds a
 * VirtualChannelMonitor, sends the initialize-complete and connect messages, and starts a periodic
 * ping. Outgoing messages are wrapped in a CONTEXTMSG, serialized to JSON, encoded as UTF-8 and
 * handed to the monitor; incoming ones come back through OnMessageReceived, which answers pings
 * itself and turns connect and shutdown messages into events. The ping timer, incoming ping
 * responses and resyncs after a restored channel all move one shared ping state, and a ping left
 * unanswered for two further ticks raises a shutdown.
 */
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using RaltaRix;
using RaltaRix.Connectors.Citrix.WFAPI;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;
using Newtonsoft.Json;
using Torrovio.Shared;
using Torrovio.Shared.Extensions;
using Formatting = Newtonsoft.Json.Formatting;
using IServiceProvider = System.IServiceProvider;
using Message = System.Windows.Forms.Message;

namespace RaltaRix.Connectors.Citrix.CitrixPresentationServer;

using static VDAPI;

/// <summary>
/// Class definition for CitrixListener.  The CitrixListener
/// class is the main component of the Citrix Presentation
/// Server.  It managages communication with the citrix client
/// and handles events that it receives from the client.
/// 
/// Communication with the client is accomplished through a virtual
/// channel driver.  The communication path looks like this:
/// 
/// CitrixPresentationServerClient <---> VCD.dll  [(IPC) <---> WFICA32.exe (VC) <---> WFSHELL32.exe (VC)] <---> VC Driver <---> RaltaRixAPI.dll <---> Presentation Server 
/// </summary>
[ServiceAttribute(typeof(IServerListener), ServiceType.Singleton, SupportedContainers.Native)]
public class ServerCitrixListener : IServerListener, ICitrixListener
{
    /// <summary>
    /// Used as the method-name prefix in ChangePingState traces.
    /// </summary>
    const string CLASS_NAME = "ServerCitrixListener";

    private enum CitrixListenerStatus
    {
        Running,         // all is good.
        Stopping,        // Stopping
    };

    /// <summary>
    /// Progress of the ping cycle, shared by the timer callback, the receive path and the resync
    /// handler. The timer sends a fresh ping from None, ResponseReceived or ResetByResync, and
    /// treats WaitingForResponse as a ping still outstanding.
    /// </summary>
    enum PingState
    {
        None = 0,
        WaitingForResponse = 1,
        ResponseReceived = 2,
        ResetByResync = 3
    }

    /// <summary>
    /// Raised from OnMessageReceived with a null sender and the converted Message. A matching
    /// message only counts as handled when a handler is attached.
    /// </summary>
    public event EventHandler<CitrixMessageEventArgs> ContextRequestReceived;
    public event EventHandler<CitrixMessageEventArgs> ContextResponseReceived;
    /// <summary>
    /// Also raised by the ping timeout, with an empty Message.
    /// </summary>
    public event EventHandler<CitrixMessageEventArgs> ShutdownRequestReceived;
    public event EventHandler AdapterClosed;

    #region Private members
    /// <summary>
    /// Created only in Start when the ping interval is not -1, so it stays null when pinging is
    /// disabled; Stop checks for that.
    /// </summary>
    private Timer mPingTimer = null;
    private CitrixContextData mContextData;

    private ISyncEventFactory _syncEventFactory;

    private IServiceProvider mProvider;

    /// <summary>
    /// Copied from VcPingInterval in Start and used as the timer period in milliseconds; the
    /// timeout trace divides it by 1000 to show seconds.
    /// </summary>
    private int mPingTimerInterval;

    /// <summary>
    /// Starts as None, the enum's zero value, so the first timer tick sends a ping.
    /// </summary>
    private PingState mPingState;

    /// <summary>
    /// Counts resends of the current outstanding ping, and every ChangePingState call resets it to
    /// zero. At 0 a tick resends once; at 1 the next tick shuts down.
    /// </summary>
    private int mPingAttempts;

    /// <summary>
    /// Set once the connect response arrives and never cleared. While it is false, every ping
    /// response triggers another connect request.
    /// </summary>
    private bool mReceivedConnectResponse;

    private VirtualChannelMonitor mMonitor;

    private ISerializerService mSerializerService;

    /// <summary>
    /// Set only when the termination message arrives with a ShutdownRequestReceived handler
    /// attached. After that, SendMessage refuses to send, which stops ping requests and responses.
    /// Resync, initialize-complete and connect messages go through SendMessageInternal and are not
    /// affected.
    /// </summary>
    private bool _receivedQuitNotification;
    #endregion

    #region Properties

    /// <summary>
    /// Gets stored context data
    /// </summary>
    public CitrixContextData ContextData => mContextData;

    /// <summary>
    /// Allow us to know if this is server or client listener
    /// </summary>
    public bool IsClient => false;

    /// <summary>
    /// Flag indicates if connector alive or not
    /// </summary>
    public bool IsAlive => mMonitor != null && mMonitor.IsMonitoring;

    /// <summary>
    /// Current connection state
    /// </summary>
    public bool IsConnected => IsAlive;

    /// <summary>
    /// Used to store current Project path for now only used by StudioConnector
    /// </summary>
    public string ProjectPath { get; set; }

    /// <summary>
    /// Auto-reset event created unsignaled in Initialize and handed to the VirtualChannelMonitor in
    /// Start. It is null until Initialize runs, so Initialize must come first.
    /// </summary>
    public ISyncEvent MessageChunkReceived { get; set; }

    /// <summary>
    /// Set from outside this class. While true, the ping timer skips its tick without touching the
    /// ping state or the attempt count.
    /// </summary>
    public bool ReceivingMessage { get; set; }

    #endregion

    /// <summary>
    /// Intializes the instance.  Gets a sync event factory and a
    /// serializer service.
    /// </summary>
    public void Initialize(CitrixContextData data, IServiceProvider provider)
    {
        mContextData = data ?? throw new ArgumentNullException("data");
        mProvider = provider ?? throw new ArgumentNullException("provider");

        _syncEventFactory = mProvider.GetService<ISyncEventFactory>();
        mSerializerService = mProvider.GetService<ISerializerService>();
        MessageChunkReceived = _syncEventFactory.CreateAutoResetEvent(false);
    }

    /// <summary>
    /// Starts the Citrix connector.
    /// </summary>
    /// <returns></returns>
    public bool Start() 
    {
        var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Starting server listener, version: {currentVersion}");

        mPingTimerInterval = mContextData.VcPingInterval;

        WFAPIX.RunLocal = mContextData.CitrixRunLocal;

        // Handlers are attached before the monitor's timer starts, so messages that arrive right
        // after StartTimer still reach OnMessageReceived.
        mMonitor = new VirtualChannelMonitor(mSerializerService, mContextData, MessageChunkReceived);
        mMonitor.MessageReceived += OnMessageReceived;
        mMonitor.VirtualChannelConnectionRestored += OnVirtualChannelConnectionRestored;

        if (!mMonitor.IsMonitoring)
        {
            mMonitor.StartTimer();
        }
        
        // Both sends below go through mMonitor, so they must follow its construction.
        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"Sending initialize complete msg to client: Unique Id [{mContextData.UniqueId}]");

        // Send INIT_COMPETE
        if (!SendContextInitializeComplete(mContextData.UniqueId))
        {
            Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending context initialize complete");
        }

        // Send a connect to the context to start up a session
        if (!SendContextConnectRequest())
        {
            Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending connect request");
        }
        else
        {
            Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Sent Context connect request to client context");
        }

        // Start ping timer - only if vc_pingDelay != -1
        if (mPingTimerInterval != -1)
        {
            Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Starting ping timer.  Ping will be sent to client every {mPingTimerInterval} ms");

            Thread.Sleep(200); // Give the client a chance to start up

            // The timer is created disarmed and then armed with a due time of 0. The first ping
            // therefore goes out at once on a pool thread, and then every mPingTimerInterval ms.
            mPingTimer = new Timer(OnTimerCallback, null, Timeout.Infinite, mPingTimerInterval);
            mPingTimer.Change(0, mPingTimerInterval);
        }

        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Server listener started");
        // Returns true even when the initialize-complete or connect send reports failure; those
        // failures are only traced.
        return true;
    }

    /// <summary>
    /// Stops the citrix connector.
    /// </summary>
    /// <returns></returns>
    public bool Stop(bool force)
    {
        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Stopping server listener");

        try
        {
            if (mPingTimer != null)
            {
                mPingTimer.Change(Timeout.Infinite, Timeout.Infinite); // stop ping
            }

            // Both stops share one try block, so an exception from the timer change skips
            // StopTimer and is only published. Stop still returns true either way.
            mMonitor.StopTimer();
        }
        catch (Exception ex)
        {
            Diagnostic.PublishException(ex);
        }

        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Server listener stopped");
        return true;
    }

    #region Virtual Channel Messaging

    public bool SendMessage(CitrixMessageData citrixMessageData)
    {
        if (_receivedQuitNotification)
        {
            return false;
        }
        // All public sends use the CONTEXTMSG internal type.
        return SendMessageInternal(INTERNALMSGTYPE.CONTEXTMSG, citrixMessageData);
    }

    /// <summary>
    /// Sends a ping to the client.
    /// </summary>
    /// <returns></returns>
    public bool SendPingRequest()
    {
        return SendMessage(new CitrixMessageData((int)wmVCPingRequest, null, null, "PingRequest"));
    }


    #endregion

    #region Callbacks

    /// <summary>
    /// Called when a data notification is received.  All of the data
    /// messages are handled here.
    /// </summary>
    /// <param name="contextMessage">A serialized context message class.  The data is returned here
    /// via the contextMessage.lParam member.  wParam contains the original message id.</param>
    /// <returns></returns>
    private bool OnMessageReceived(CONTEXTMSG contextMessage, bool compressed, string uniqueId)
    {
        // Pings are handled before conversion to a Message and never reach the events.
        if (contextMessage.uType == wmVCPingResponse) // Ping
        {
            // The Context should have a seesssion open with the client
            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Ping response received from client");

            // Each ping response doubles as a retry point: until the connect response has been
            // seen, it resends the connect request.
            if (!mReceivedConnectResponse)
            {
                Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Did not receive a connection response from client. Resending request");

                if (!SendContextConnectRequest())
                {
                    Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending context connect request");
                }
            }

            // Moving to ResponseReceived zeroes the attempt count, so the next tick sends a new
            // ping instead of counting toward the timeout.
            ChangePingState(PingState.ResponseReceived);
            return true;
        }
        
        if (contextMessage.uType == wmVCPingRequest) // ping
        {
            // ping request is going from client to server
            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Ping request received from client. Sending response");

            // The reply goes through SendMessage, so once the shutdown flag is set the client's
            // ping goes unanswered.
            if (!SendPingResponse())
            {
                Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending ping response");
            }

            return true;
        }

        Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Context message received from client");

        // Convert to a Message
        var message = ConvertToMessage(contextMessage);

        // Simple little case to determine if this is the connection response message
        if (!mReceivedConnectResponse && message.Msg == 32771)
        {
            mReceivedConnectResponse = true;
        }

        // These checks use the raw uType, while the connect-response check above uses the
        // converted Message's Msg. If the matching event has no handler, control falls through and
        // the method returns false.
        if (contextMessage.uType == 32772ul && ContextRequestReceived != null) // Context Connect Request
        {
            // The client is requesting a connection from the server.  What this means is, the client
            // is wanting this context's ip/ports for client ICA connections.
            ContextRequestReceived.Invoke(null, new CitrixMessageEventArgs(message, compressed, uniqueId));
            return true;
        }

        if (contextMessage.uType == 32773ul && ContextResponseReceived != null) // Context Connect Response
        {
            // The client has streamed over a response containing IP/Port for ICA server
            ContextResponseReceived.Invoke(null, new CitrixMessageEventArgs(message, compressed, uniqueId));
            return true;
        }

        if (contextMessage.uType == 32768ul && ShutdownRequestReceived != null) // Context Termination
        {
            // The flag is set before the handlers run, so anything they send through SendMessage
            // is refused.
            _receivedQuitNotification = true;
            ShutdownRequestReceived.Invoke(null, new CitrixMessageEventArgs(message, compressed, uniqueId));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ping callback, called every VCPingTimerInterval iterations.
    /// </summary>
    /// <param name="state"></param>
    private void OnTimerCallback(object state)
    {
        // make sure we are not receiving incoming messages
        if (ReceivingMessage)
        {

            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Busy receiving incoming message. No Ping sent.");

            return;
        }
        // A fresh ping is sent only from a settled state; a WaitingForResponse state falls to the
        // retry or timeout branches below.
        if (mPingState == PingState.None || mPingState == PingState.ResponseReceived || mPingState == PingState.ResetByResync)
        {
            ChangePingState(PingState.WaitingForResponse);
            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Sending ping request {mPingAttempts} to client");
            if (!SendPingRequest())
            {
                Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending ping request");
            }
        }
        else if (mPingAttempts < 1)
        {
            // For example, with a 5000 ms interval: the tick at 0 s sends a ping and waits; the
            // tick at 5 s finds attempts at 0, raises it to 1 and resends; the tick at 10 s finds
            // 1 and shuts down. This happens unless a response or resync changed the state in
            // between.
            mPingAttempts++;
            Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Sending ping request {mPingAttempts} to client");
            if (!SendPingRequest())
            {
                Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{mContextData.Name}: Error sending ping request");
            }
        }
        else
        {
            Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR,
                $"{mContextData.Name}: No response to last ping request was received within {mPingTimerInterval / 1000} seconds. " +
                $"Shutting down server runtime");
            // The timer is halted before the event is raised so no further ticks fire. The event
            // carries an empty, uncompressed Message with this context's unique id, and
            // _receivedQuitNotification stays unset.
            mPingTimer.Change(Timeout.Infinite, Timeout.Infinite);

            ShutdownRequestReceived?.Invoke(null, new CitrixMessageEventArgs(new Message(), false, mContextData.UniqueId));
        }
    }

    /// <summary>
    /// Callback for when the connection is restored to the 
    /// virtual channel driver
    /// </summary>
    private void OnVirtualChannelConnectionRestored(object sender, EventArgs e)
    {
        string method = "ServerCitrixListener.OnVirtualChannelConnectionRestored";

        Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, $"{method}: Connection to virtual channel driver restored.  Sending resync message to virtual channel driver");

        // Resend client context resync
        if (!SendResync(mContextData.UniqueId))
        {
            Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, $"{method}: Failed to send Resync message to virtual channel driver");
            return;
        }

        // ResetByResync zeroes the attempts, so a ping lost during the outage does not count
        // toward the timeout. If the resync send fails, the state is left as it was.
        ChangePingState(PingState.ResetByResync);
    }
    #endregion

    #region Private Methods

    private bool SendResync(string uniqueId)
    {
        // Sent with protocol 0 and the unique id as contents, as RESYNC_MSG rather than
        // CONTEXTMSG, and it bypasses the shutdown flag.
        return SendMessageInternal(INTERNALMSGTYPE.RESYNC_MSG, new CitrixMessageData((int)0, null, StringToArray(uniqueId), "ReSync"));
    }

    private bool SendContextInitializeComplete(string uniqueId)
    {
        return SendMessageInternal(INTERNALMSGTYPE.SERVER_READY_MSG, new CitrixMessageData(32777, null, StringToArray(uniqueId), "ContextInit"));
    }

    private bool SendContextConnectRequest()
    {
        // BitConverter.GetBytes on a long yields 8 bytes in machine byte order.
        return SendMessageInternal(INTERNALMSGTYPE.CONTEXTMSG, new CitrixMessageData(32770, BitConverter.GetBytes((long)1), null, "ContextConnect"));
    }

    private bool SendPingResponse()
    {
        // Uses SendMessage rather than SendMessageInternal, so it honours the shutdown flag just
        // like ping requests.
        return SendMessage(new CitrixMessageData((int)wmVCPingResponse, null, null, "PingResponse"));
    }

    private bool SendMessageInternal(INTERNALMSGTYPE msgType, CitrixMessageData citrixMessageData)
    {
        CONTEXTMSG contextMsg = default;
        // The protocol number becomes the uType that OnMessageReceived compares against on the
        // other side.
        contextMsg.uType = (ulong)citrixMessageData.MessageProtocol;
        contextMsg.wParam = citrixMessageData.TransactionId;
        contextMsg.lParam = citrixMessageData.MessageContents;

        // The JSON text goes out as UTF-8 bytes; the receiving path hands OnMessageReceived an
        // already deserialized CONTEXTMSG.
        var jsonMessage = mSerializerService.Serialize(contextMsg);
        var messageBytes = Encoding.UTF8.GetBytes(jsonMessage);

        mMonitor.SendMessage(messageBytes, msgType, citrixMessageData);

        // Returns true once the bytes are handed to the monitor; a failure in the serializer or
        // monitor surfaces as an exception instead.
        return true;
    }

    private void ChangePingState(PingState pingState)
    {
        var methodName = $"{CLASS_NAME}.ChangePingState";

        Diagnostic.TraceVerbose(TraceCategory.CITRIX_CONNECTOR, $"{methodName}: Changing ping state from {mPingState} to {pingState}");

        mPingState = pingState;
        // Every state change zeroes the attempt count, including the move to WaitingForResponse
        // when a fresh ping goes out.
        mPingAttempts = 0;
    }

    #endregion
    
}
