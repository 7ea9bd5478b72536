/*
 * Connects a host process to a browser extension for virtual controls. Outgoing method invokes and
 * events go out either as objects written through StdOutWriter or as messages pushed through the
 * browser synchronization object, and replies that come back are matched to their waiting callers
 * by transaction id. The first adapter info message sets the X-ray flags and picks the content
 * bridge service that reads and writes X-ray files; deserialization requests that arrive before it
 * are queued and replayed afterwards. X-ray master, config, type attribute dictionary and ghost
 * database content are pushed to documents, with the database split into chunks that fit a
 * character buffer. A per-broker map of the file paths already sent is kept, so that a later save
 * request from a control is accepted only for one of those same paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Services;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using Torrovio.Web.MessagingHost.Messaging;
using Torrovio.Web.MessagingHost.Xray;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.Service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Holds the host-side state that the three interfaces share: the broker, the event dispatch
    /// thread, the table of invokes waiting for replies, the current adapter info and the chosen
    /// bridge service. Start must be called for the dispatcher and synchronization handler to run,
    /// and Stop hands off to JSONHelper before stopping the synchronization handler.
    /// </summary>
    public class VirtualControlMessageHandler : IVirtualControlExtensionMessageHandler, IVirtualMethodSender, IVirtualEventRaise
    {
        /// <summary>
        /// Passed unchanged to ActiveInvoke.WaitForReply by SendInvokeMessage; when the wait
        /// returns false, the caller gets a timeout error string and false.
        /// </summary>
        private const int WAIT_TIMEOUT = 15000;
        private const string CLASS_NAME = "VirtualControlMessageHandler";
        /// <summary>
        /// Extension-side method that receives a serialized XrayFileContents for every data type,
        /// including the Db entry whose payload is only a chunk count.
        /// </summary>
        private const string XRAY_DATA_HANDLER = "HandleXrayData";
        private const string XRAY_ENABLED = "SetXrayEnabled";
        private const string XRAY_SELFHEALING_ENABLED = "SetXraySelfHealingEnabled";
        private const string IDENTIFY_CONTAINERS = "IdentifyContainers";
        /// <summary>
        /// Top-level JSON property whose value is copied from the stored file over an incoming
        /// payload before saving, and which is extracted and sent alongside each data file and
        /// ghost chunk count.
        /// </summary>
        private const string ADAPTER_CHECKSUMS_KEY = "AdapterChecksums";
        /// <summary>
        /// Sent as an event name with the args "[]" when ValidateXray reports that it created new
        /// files, using a URI that carries this process's id.
        /// </summary>
        private const string XRAY_MASTERFILE_CREATED = "XrayMasterCreated";
        private const string SET_MH_PROCESS_ID = "SetMessagingHostProcessId";
        private const string RECORDING_ENABLED = "SetRecordingEnabled";
        private const string DESIGN_MODE = "SetInDesignMode";
        private const string XRAY_WEB_IDLE_TIMEOUT = "SetXrayWebIdleTimeout";
        /// <summary>
        /// Both ghost chunkers use this as the target length of one chunk, measured in string
        /// characters and, in the sorted chunker, including the surrounding brackets.
        /// </summary>
        private const int BUFFER_SIZE = 800000; // characters; 1.6MB worst-case UTF-16 serialized
        /// <summary>
        /// SerializeXrayJson compares these limits against Payload.Length, which is a count of
        /// characters; Db payloads get the larger limit and every other data type the smaller one.
        /// </summary>
        private const int MAX_XRAY_FILEDATA_PAYLOAD_SIZE = 4096;  // 4KB
        private const int MAX_XRAY_DB_PAYLOAD_SIZE = 104000000;   // 100MB
        /// <summary>
        /// In SendEvent, an args string of exactly 511 characters still uses the normal event
        /// message, while 512 or more switches to the dynamic message.
        /// </summary>
        private const int EVENT_ARG_PAYLOAD_MAX_SIZE = 511; // Align with C# part of the webadapter. See VIRTUAL_EVENT_ARG_MARSHALLED_SIZE in VirtualControl.const.ts.

        private MessagingHostVirtualBroker mVirtualBroker;
        private readonly EventDispatchThread mEventDispatcher;
        /// <summary>
        /// Only NextTransactionId advances this, so ids start at 1; transaction id 0 stays free for
        /// the fire-and-forget invokes of SendInvokeMethod, which HandleInvokeReply ignores.
        /// </summary>
        private int mLastSentTransactionId;
        private BrowserMessagingHostSynchronization mBrowserSynchronization;
        private readonly SynchronizationHandler mSynchronizationHandler;
        /// <summary>
        /// Maps a transaction id to the ActiveInvoke whose caller is blocked in SendInvokeMessage.
        /// Every access locks on the dictionary itself, because entries are added on the sending
        /// thread and removed by whichever thread delivers replies.
        /// </summary>
        private readonly Dictionary<int, ActiveInvoke> mActiveWaitingInvokes;
        /// <summary>
        /// Stays null until the first adapter info arrives and becomes null again when the last
        /// service disconnects. While it is null, deserialization messages are queued and
        /// ValidateXray returns no master.
        /// </summary>
        private AdapterInfoProperties mAdapterInfoProps;
        /// <summary>
        /// Recomputed on every adapter info message as InDesignMode AND EnableXrayVision;
        /// SerializeXrayJson refuses to write unless this is true.
        /// </summary>
        private bool mXraySerializationEnabled = false;
        /// <summary>
        /// Replaced in OnAdapterInfoReceived under mBridgeServiceSyncLock; ValidateXray takes the
        /// same lock while it opens a master through it.
        /// </summary>
        private IProjectXrayContentBridgeService mProjectXrayContentBridgeService;
        private readonly object mBridgeServiceSyncLock = new object();
        /// <summary>
        /// Maps a broker id to the file path last sent to that broker's document for each data
        /// type. Entries are written by SendXrayDataToDocument and SendGhostArrayChunkCount, read
        /// by SerializeXrayJson to validate save requests, and dropped when the control is
        /// destroyed.
        /// </summary>
        private ConcurrentDictionary<ulong, ConcurrentDictionary<XrayDataType, string>> mBrokerIdToXrayFilePath = new ConcurrentDictionary<ulong, ConcurrentDictionary<XrayDataType, string>>();
        /// <summary>
        /// Deserialization messages that arrived before any adapter info; guarded by locking the
        /// list itself, drained by OnAdapterInfoReceived and pruned by broker id in
        /// SendControlDestroyedNotification.
        /// </summary>
        private List<XrayDeserializationMessage> mPendingXrayDeserializationMessages = new List<XrayDeserializationMessage>();

        public EventDispatchThread EventDispatchThread
        {
            get { return mEventDispatcher; }
        }

        public BrowserMessagingHostSynchronization BrowserMessagingHostSynchronization
        {
            get
            {
                return mBrowserSynchronization;
            }
        }

        /// <summary>
        /// Subscribes to the synchronization object's events before the handler and dispatcher are
        /// built, so no adapter info or message raised after construction is missed. The dispatcher
        /// receives the same SynchronizationHandler instance that Start and Stop control.
        /// </summary>
        public VirtualControlMessageHandler()
        {
            mVirtualBroker = new MessagingHostVirtualBroker(this);
            mBrowserSynchronization = new BrowserMessagingHostSynchronization();
            mBrowserSynchronization.MessageArrived += OnMessageArrived;
            mBrowserSynchronization.AdapterInfoReceived += OnAdapterInfoReceived;
            mBrowserSynchronization.ServiceDisconnected += OnServiceDisconnected;
            mSynchronizationHandler = new SynchronizationHandler(this);
            mEventDispatcher = new EventDispatchThread(this, mSynchronizationHandler);
            mActiveWaitingInvokes = new Dictionary<int, ActiveInvoke>();
        }
        public void Start(string infixName)
        {
            Tracing.TraceInfo("VirtualControlMessageHandler.Start: Starting");

            // The dispatcher starts first so that events queued by HandleVirtualControlEvent have
            // a consumer before the synchronization handler begins delivering traffic.
            mEventDispatcher.Start();
            mSynchronizationHandler.Start(infixName);
        }

        public void Stop()
        {
            // Throws ApplicationException when mBrowserSynchronization is null, before any
            // shutdown step runs.
            CheckStarted();
            JSONHelper.HandleStopping(this);
            mSynchronizationHandler.Stop();
        }

        public void HandleFeatureFlags()
        {
            mEventDispatcher.HandleFeatureFlags();
        }

        public int AdapterFeatureVersion
        {
            get
            {
                // Reports 0 and, below, an empty string whenever no adapter info is held, either
                // before the first message or after the last service disconnected.
                return mAdapterInfoProps?.AdapterFeatureVersion ?? 0;
            }
        }

        public string AdapterFeatureFlagsJson
        {
            get
            {
                return mAdapterInfoProps?.AdapterFeatureFlagsJson ?? String.Empty;
            }
        }

        /// <summary>
        /// Completes a SendInvokeMessage call by handing it the reply with the matching transaction
        /// id. Id 0 is dropped at once, because SendInvokeMethod uses 0 for invokes that expect no
        /// reply. The queue size is read before the removal, and only for the error trace when no
        /// waiter matches, for example a reply that arrives after the sender already timed out.
        /// </summary>
        public void HandleInvokeReply(InvokeMethodReply methodReply)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.HandleInvokeReply";
            if (methodReply.TransactionId == 0)
            {
                Tracing.TraceVerbose(CLASS_NAME, "Ignoring transactionId {0}", methodReply.TransactionId);
                return;
            }

            int count;
            lock (mActiveWaitingInvokes)
            {
                count = mActiveWaitingInvokes.Count;
            }

            // Get the queued invoke and remove from queue
            ActiveInvoke activeInvoke = GetAndRemoveWaitingInvoke(methodReply.TransactionId);

            if (activeInvoke != null)
            {
                // The waiter in SendInvokeMessage reads Reply after WaitForReply returns true;
                // when Reply is still null, it reports that the stdin reader did not set it.
                activeInvoke.Reply = methodReply;
                Tracing.TraceVerbose(CLASS_NAME, "Reply to method {0} with transactionId {1} was received", activeInvoke.Invoke.Method, activeInvoke.Invoke.TransactionId);
                return;
            }

            Tracing.TraceError(CLASS_NAME, "Reply with transactionId {0} was received, but there are no waiting invokes with that transaction number. Number of queued invokes={1}", methodReply.TransactionId, count);
        }

        public void HandleVirtualControlEvent(EventRaiseMessage virtualControlEvent)
        {
            // Events are queued on the dispatch thread rather than handled on the calling thread.
            mEventDispatcher.AddEvent(virtualControlEvent);
        }

        public void HandleProfileNotification(string extensionId)
        {
            mSynchronizationHandler.HandleProfileNotification(extensionId);
        }

        public void SendFeatureFlagsMessage(FeatureFlagsMessage featureFlagsMessage)
        {
            StdOutWriter.Instance.WriteObject(featureFlagsMessage);
        }

        /// <summary>
        /// Pushes the X-ray data for one component to a document in a fixed order: open or create
        /// the master, then the master file (design mode only), then config, then TAD, and finally
        /// the ghost database as a chunk count followed by chunks. An empty database or any failure
        /// while reading or chunking it still sends a Db entry with count 0 and "{}" checksums, so
        /// the extension is always told how many chunks to expect.
        /// </summary>
        public void HandleSendingGhostListMessage(XrayGhostListMessage xrayGhostListMessage)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.HandleSendingGhostListMessage";

            var xrayMaster = ValidateXray(xrayGhostListMessage.Id, true, out XrayFileSearchResult searchResult);
            var uri = xrayGhostListMessage.Uri;
            if (xrayMaster == null)
            {
                Tracing.TraceWarning(CLASS_NAME + ": X-ray master is not available; GhostList not sent");
                return;
            }
            if (searchResult == XrayFileSearchResult.FilesCreated)
            {
                // The event URI takes this process's id in the first position and copies the
                // broker, translator and object ids from the request.
                ulong currProcess = (ulong)Process.GetCurrentProcess().Id;
                IpcUri fromDesk = new IpcUri(currProcess, xrayGhostListMessage.Uri.BrokerId, xrayGhostListMessage.Uri.TranslatorId, xrayGhostListMessage.Uri.ObjectId);
                SendEvent(fromDesk, XRAY_MASTERFILE_CREATED, "[]");
            }
            if (mAdapterInfoProps.InDesignMode)
            {
                SendXrayDataToDocument(uri, xrayMaster.FileName, XrayDataType.Master);
            }

            SendXrayDataToDocument(uri, xrayMaster.ConfigurationFile, XrayDataType.Config);
            SendXrayDataToDocument(uri, xrayMaster.TypeAttributeDictionaryFile, XrayDataType.TAD);

            if (searchResult == XrayFileSearchResult.FilesCreated)
            {
                ulong currProcess = (ulong)Process.GetCurrentProcess().Id;
                IpcUri fromDesk = new IpcUri(currProcess, xrayGhostListMessage.Uri.BrokerId, xrayGhostListMessage.Uri.TranslatorId, xrayGhostListMessage.Uri.ObjectId);
                SendEvent(fromDesk, XRAY_MASTERFILE_CREATED, "[]");
            }

            try
            {
                // Uses the bridge service's compressed-content call, the same call
                // CorrectAdapterChecksumsBeforeSaving uses for Db data.
                string ghostString = mProjectXrayContentBridgeService.GetCompressedContent(xrayMaster.ObjectIdentificationDatabaseFile);
                if (string.IsNullOrWhiteSpace(ghostString))
                {
                    Tracing.TraceWarning(CLASS_NAME + ": GhostList is empty which is expected the very first time [path=" + xrayMaster.ObjectIdentificationDatabaseFile + "]");
                    SendGhostArrayChunkCount(uri, xrayMaster.ObjectIdentificationDatabaseFile, 0, "{}");
                }
                else
                {
                    ChunkXrayDatabaseString(ghostString, uri, xrayMaster.ObjectIdentificationDatabaseFile);
                }
            }
            catch (Exception e)
            {
                // Also catches the ApplicationException that ChunkXrayDatabaseString throws when
                // the content does not have the shape of an X-ray database.
                Tracing.TraceError(CLASS_NAME, "Exception parsing GhostList: {0}", e);
                Tracing.TraceException(e);
                SendGhostArrayChunkCount(uri, xrayMaster.ObjectIdentificationDatabaseFile, 0, "{}");
            }
        }

        /// <summary>
        /// Sends the adapter settings a newly loaded document needs, all as fire-and-forget
        /// invokes: X-ray enabled, design mode, idle timeout, this process's id, recording enabled,
        /// an empty default value and, when enabled, container identification. Each group sits in
        /// its own try so that a failure in the first group does not stop the process id and
        /// recording flag from being sent. Without adapter info the message is parked and replayed
        /// later by OnAdapterInfoReceived.
        /// </summary>
        public void HandleXrayDeserializationMessage(XrayDeserializationMessage xrayDeserializationMessage)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.HandleXrayDeserializationMessage";

            if (mAdapterInfoProps == null)
            {
                // Not connected to UWA yet. Save the message and come back to it later.
                lock (mPendingXrayDeserializationMessages)
                {
                    mPendingXrayDeserializationMessages.Add(xrayDeserializationMessage);
                    Tracing.TraceInfo(
                        $"{CLASS_NAME}: Saving X-ray deserialization message {xrayDeserializationMessage.Uri}, " +
                        $"there are now {mPendingXrayDeserializationMessages.Count} pending messages");
                }
                return;
            }

            var docUri = xrayDeserializationMessage.Uri;
            try
            {
                // bool.ToString yields "True" or "False", and that text is what the extension
                // receives as the single argument.
                SendInvokeMethod(docUri, XRAY_ENABLED, mAdapterInfoProps.EnableXrayVision.ToString());
                SendInvokeMethod(docUri, DESIGN_MODE, mAdapterInfoProps.InDesignMode.ToString());
                var connectionTimeout = mAdapterInfoProps.XrayWebIdleTimeout;
                // A negative timeout is clamped to 0 before sending, so a configured value of -5
                // goes out as "0".
                if (connectionTimeout < 0)
                {
                    Tracing.TraceWarning($"{CLASS_NAME}: {connectionTimeout} is an invalid value for {nameof(mAdapterInfoProps.XrayWebIdleTimeout)}, Will use 0");
                    connectionTimeout = 0;
                }
                SendInvokeMethod(docUri, XRAY_WEB_IDLE_TIMEOUT, connectionTimeout.ToString());
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} exception sending XRAY_ENABLED or DESIGN_MODE or XrayWebIdleTimeout");
                Tracing.TraceException(e);
            }

            try
            {
                string processId = Process.GetCurrentProcess().Id.ToString();
                Tracing.TraceVerbose(CLASS_NAME + ": Setting processId of MessagingHost=" + processId + " for document " + docUri.ToString());
                SendInvokeMethod(docUri, SET_MH_PROCESS_ID, processId);

                Tracing.TraceVerbose($"{CLASS_NAME}: Sending RecordingEnabled={mAdapterInfoProps.RecordingEnabled} to document {docUri.ToString()}");
                SendInvokeMethod(docUri, RECORDING_ENABLED, mAdapterInfoProps.RecordingEnabled.ToString());
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} exception sending RECORDING_ENABLED");
                Tracing.TraceException(e);
            }

            // Send an empty default value to tell extension there is no default value.
            SendXrayDataToDocument(docUri, "", XrayDataType.DefaultValue);

            // The == true comparison treats missing adapter info as container identification
            // disabled.
            bool identifyContainers = mAdapterInfoProps?.IdentifyContainers == true;
            string containerIdStatus = identifyContainers ? "enabled" : "disabled";
            Tracing.TraceInfo(CLASS_NAME + ": Container identification " + containerIdStatus);
            if (identifyContainers)
            {
                // A null argument makes SendInvokeMethod send an empty Args array.
                SendInvokeMethod(docUri, IDENTIFY_CONTAINERS, null);
            }
        }

        /// <summary>
        /// Saves X-ray content that a control sends back. The write proceeds only when a
        /// design-file bridge service is active, serialization is enabled, the broker has a
        /// recorded path for the data type and that path equals the one in the payload, and the
        /// payload fits the size limit for its type. Db payloads are stored through the
        /// compressed-content call and the others as plain content. Whenever the JSON deserialized,
        /// a Db request announces a ghost list refresh in finally, even if the save itself was
        /// rejected or failed.
        /// </summary>
        public void SerializeXrayJson(string jsonString, ulong brokerId)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.SerializeXrayJson";

            string xrayFilePath = "";
            XrayFileContents xrayFileContents = null;
            try
            {
                if (mProjectXrayContentBridgeService == null)
                {
                    Tracing.TraceError(CLASS_NAME + ": " + $"Bridge service is not initialized. Cannot serialize X-ray content. brokerId={brokerId}");
                    return;
                }
                if (!(mProjectXrayContentBridgeService is DesignFileContentBridgeService) || !mXraySerializationEnabled)
                {
                    Tracing.TraceError(CLASS_NAME + ": " +
                        $"Cannot serialize X-ray content. brokerId={brokerId} bridge service={mProjectXrayContentBridgeService.GetType().Name} " +
                        $"mXraySerializationEnabled={mXraySerializationEnabled}");
                    return;
                }

                // If this deserialization throws, xrayFileContents stays null, so the finally
                // block sends no refresh message.
                xrayFileContents = JsonConvert.DeserializeObject<XrayFileContents>(jsonString);

                // The recorded path exists only if SendXrayDataToDocument or
                // SendGhostArrayChunkCount previously sent this type to the same broker and the
                // control has not been destroyed since.
                xrayFilePath = GetXrayFilePathForBrokerId(brokerId, xrayFileContents.XrayDataType);
                if (string.IsNullOrEmpty(xrayFilePath))
                {
                    Tracing.TraceError($"{CLASS_NAME}: No file path found for brokerId={brokerId}, datatype={xrayFileContents.XrayDataType}. " +
                        $"Aborting serialization.");
                    return;
                }

                // Check if the file path from the control matches the expected file path
                if (xrayFilePath != xrayFileContents.FilePath)
                {
                    Tracing.TraceError($"{CLASS_NAME}: Mismatch in file paths for brokerId={brokerId}, datatype={xrayFileContents.XrayDataType}. " +
                        $"XrayFileContents.FilePath=\"{xrayFileContents.FilePath}\", expected=\"{xrayFilePath}\"; Aborting serialization.");
                    return;
                }

                // This runs before the size check, so the limit applies to the rewritten payload.
                // When checksums are replaced, the length can differ from what was received,
                // because JObject.ToString reformats the JSON with indentation.
                CorrectAdapterChecksumsBeforeSaving(xrayFileContents);

                Tracing.TraceInfo(CLASS_NAME, "XrayType: {0}, FilePath: \"{1}\"", xrayFileContents.XrayDataType, xrayFilePath);
                if (xrayFileContents.Enabled)
                {
                    // For example, a Config payload of 5000 characters exceeds the 4096 limit and
                    // is rejected, while a Db payload may run up to 104000000 characters.
                    int maxPayloadSize = 0;

                    switch (xrayFileContents.XrayDataType)
                    {
                        case XrayDataType.Db:
                            maxPayloadSize = MAX_XRAY_DB_PAYLOAD_SIZE;
                            break;
                        default:
                            maxPayloadSize = MAX_XRAY_FILEDATA_PAYLOAD_SIZE;
                            break;
                    }

                    if (xrayFileContents.Payload.Length > maxPayloadSize)
                    {
                        Tracing.TraceError(CLASS_NAME,
                            $"X-ray content size ({xrayFileContents.Payload.Length} characters) exceeds " +
                            $"maximum allowed size ({maxPayloadSize} characters) for brokerId={brokerId}. " +
                            $"XrayType: {xrayFileContents.XrayDataType}, FilePath: \"{xrayFilePath}\"; Cannot serialize X-ray content.");
                        return;
                    }

                    if (xrayFileContents.XrayDataType == XrayDataType.Db)
                    {
                        mProjectXrayContentBridgeService.SetCompressedContent(xrayFilePath, xrayFileContents.Payload);
                    }
                    else
                    {
                        mProjectXrayContentBridgeService.SetContent(xrayFilePath, xrayFileContents.Payload);
                    }
                }
                else
                {
                    Tracing.TraceVerbose(CLASS_NAME, "Skipping serialization: XrayType: {0}, FilePath: \"{1}\"", xrayFileContents.XrayDataType, xrayFilePath);
                }
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} Exception while serializing X-ray Json file. Xray FilePath: \"{xrayFilePath}\"");
                Tracing.TraceException(e);
            }
            finally
            {
                // Do a ghostlist refresh for all ghostlist payloads, even if we failed serialization above, so that
                // we are not ending up with stale ghostlists in the optimization window.
                if (xrayFileContents != null && xrayFileContents.XrayDataType == XrayDataType.Db)
                {
                    Tracing.TraceInfo(CLASS_NAME, "Sending XraySerializationMessage for brokerId: {0}.", brokerId);
                    StdOutWriter.Instance.WriteObject(new XraySerializationMessage(brokerId));
                }
            }
        }

        /// <summary>
        /// Replaces the AdapterChecksums value in the incoming payload with the one already stored
        /// in the file at the payload's path, adding the key if the payload lacks it. If the path
        /// is empty, the stored file is empty or it has no such key, the payload is left untouched.
        /// Because the payload is reassigned only after both parses succeed, a parse error leaves
        /// the original payload in place; the error is logged, and the save continues with that
        /// payload.
        /// </summary>
        private void CorrectAdapterChecksumsBeforeSaving(XrayFileContents contents)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.CorrectAdapterChecksumsBeforeSaving";

            try
            {
                /*
                 * Mismatch in adapter checksums between the design-time ghostlist and live app will cause app to fail at runtime.
                 * To fix it,make ghostlist checksums match of App.
                 * Technically live apps will have latest ghostlist which has correct checksums of apps, so updating ghost list containing wrong checksums with correct(App) ones
                 */

                string allData = string.Empty;
                if (!string.IsNullOrEmpty(contents.FilePath))
                {
                    // The stored file is read with the same call SerializeXrayJson later uses to
                    // write this type, compressed content for Db and plain content otherwise.
                    if (contents.XrayDataType == XrayDataType.Db)
                    {
                        allData = mProjectXrayContentBridgeService.GetCompressedContent(contents.FilePath);
                    }
                    else
                    {
                        allData = mProjectXrayContentBridgeService.GetContent(contents.FilePath);
                    }

                    if (!string.IsNullOrEmpty(allData))
                    {
                        JObject oldFileContents = JObject.Parse(allData);
                        if (oldFileContents.ContainsKey(ADAPTER_CHECKSUMS_KEY))
                        {
                            JObject newFileContents = JObject.Parse(contents.Payload);
                            newFileContents[ADAPTER_CHECKSUMS_KEY] = oldFileContents[ADAPTER_CHECKSUMS_KEY];
                            contents.Payload = newFileContents.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} Exception while correcting adapter checksums for {contents.Payload}. Xray Filepath: {contents.FilePath}");
                Tracing.TraceException(e);
            }
        }

        /// <summary>
        /// Each read consumes a new id through pre-increment, so the first read returns 1.
        /// </summary>
        public int NextTransactionId
        {
            get { return ++mLastSentTransactionId; }
        }

        /// <summary>
        /// Sends an invoke and blocks until its reply arrives or the wait times out. It returns
        /// true only when a reply was stored on the ActiveInvoke, with that reply's
        /// InvokeResultJson. On a null message, a timeout or a missing reply it returns false and
        /// sets error to a description of the problem.
        /// </summary>
        public bool SendInvokeMessage(InvokeMethodMessage invokeMessage, out string invokeResultJson, out string error)
        {
            var classMethodName = CLASS_NAME + ".SendInvokeMessage";

            invokeResultJson = null;
            error = null;

            if (invokeMessage == null)
            {
                error = "Null invokeMessage";
                Tracing.TraceError(classMethodName, error);
                return false;
            }

            ActiveInvoke activeInvoke;
            lock (mActiveWaitingInvokes)
            {
                activeInvoke = new ActiveInvoke(invokeMessage);
                // The entry is registered before the message is written, so a reply that arrives
                // immediately still finds its waiter. Reusing a transaction id replaces the
                // earlier entry.
                mActiveWaitingInvokes[invokeMessage.TransactionId] = activeInvoke;

                if (mActiveWaitingInvokes.Count > 1)
                {
                    Tracing.TraceWarning(classMethodName, "New invoke being sent while other invoke(s) in process.  New queued invoke count={0}", mActiveWaitingInvokes.Count);
                }
            }

            StdOutWriter.Instance.WriteObject(invokeMessage);

            if (activeInvoke.WaitForReply(WAIT_TIMEOUT))
            {
                if (activeInvoke.Reply != null)
                {
                    invokeResultJson = activeInvoke.Reply.InvokeResultJson;
                    return true;
                }

                error = String.Format("InvokeMethodReply was not set by stdin reader for method {0} with transaction id {1}", invokeMessage.Method, invokeMessage.TransactionId);
                Tracing.TraceError(classMethodName, error);
                return false;
            }

            error = String.Format("Timeout waiting for reply to invoke for method {0} with transaction id {1}", invokeMessage.Method, invokeMessage.TransactionId);
            Tracing.TraceError(classMethodName, error);
            return false;
        }

        /// <summary>
        /// Packs the creation details into one message and hands it to the browser synchronization
        /// object; nothing is recorded locally.
        /// </summary>
        public void SendControlCreatedNotification(IpcUri uri, IpcUri parentUri, string virtualInterfaceTypeName, string targetTypeName,
                                                   string nativeTypeName, string nativeVersion)
        {
            var createdMessage = new VirtualControlCreatedMessage
            {
                Uri = uri,
                ParentUri = parentUri,
                TargetType = targetTypeName,
                VirtualInterfaceType = virtualInterfaceTypeName,
                NativeType = nativeTypeName,
                NativeVersion = nativeVersion
            };

            mBrowserSynchronization.SendVirtualControlCreatedMessage(createdMessage);
        }

        public void SendControlDestroyedNotification(IpcUri uri)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.SendControlDestroyedNotification";

            // Dropping the broker's recorded paths first means any later SerializeXrayJson call
            // for this broker finds no path and aborts.
            RemoveXrayFilePathsForBrokerId(uri.BrokerId);

            var destroyedMessage = new VirtualControlDestroyedMessage
            {
                Uri = uri,
            };

            // Remove any pending Xray deserialization messages for this broker
            // Should never really happen but doing it defensively
            lock (mPendingXrayDeserializationMessages)
            {
                // Pending messages are matched by broker id alone, so every queued message for
                // that broker is discarded regardless of its other URI parts.
                var removedCount = mPendingXrayDeserializationMessages.RemoveAll(m =>
                {
                    IpcUri docUri = m.Uri;
                    return docUri.BrokerId.Equals(uri.BrokerId);
                });

                if (removedCount > 0)
                {
                    Tracing.TraceInfo(
                        $"{CLASS_NAME}: Removing X-ray deserialization message {uri}, " +
                        $"there are now {mPendingXrayDeserializationMessages.Count} pending messages");
                }
            }

            mBrowserSynchronization.SendVirtualControlDestroyedMessage(destroyedMessage);
        }

        /// <summary>
        /// Forwards a control event only when the broker reports a subscription for that URI and
        /// event name. Unsubscribed events are dropped after a verbose trace.
        /// </summary>
        public void ThrowEvent(IpcUri uri, string eventName, string args)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.ThrowEvent";
            if (!mVirtualBroker.IsEventSubscribed(uri, eventName))
            {
                Tracing.TraceVerbose(CLASS_NAME, "Event {0} for control {1} was not subscribed", eventName, args);
                return;
            }

            Tracing.TraceVerbose(CLASS_NAME, "Sending event {0} for control {1}", eventName, args);
            SendEvent(uri, eventName, args);
        }

        /// <summary>
        /// Chooses the transport by the character length of args: up to EVENT_ARG_PAYLOAD_MAX_SIZE
        /// it uses the normal event message, and beyond that a dynamic message that marshals the
        /// arguments itself. HandleSendingGhostListMessage calls this directly, so its
        /// master-created event skips the subscription check in ThrowEvent.
        /// </summary>
        private void SendEvent(IpcUri uri, string eventName, string args)
        {
            if (args.Length > EVENT_ARG_PAYLOAD_MAX_SIZE)
            {
                // Send over dynamic event raise buffer since args are too large for the normal buffer.
                var dynamicArgEventMessage = new VirtualControlRaiseEventDynamicMessage
                {
                    Uri = uri,
                    EventName = eventName,
                };
                dynamicArgEventMessage.MarshalArguments(args);
                mBrowserSynchronization.SendVirtualControlRaiseEventDynamicMessage(dynamicArgEventMessage);
            }
            else
            {
                // Send over normal event buffer.
                var argEventMessage = new VirtualControlRaiseEventMessage
                {
                    Uri = uri,
                    EventName = eventName,
                    JsonArgs = args
                };
                mBrowserSynchronization.SendVirtualControlRaiseEventMessage(argEventMessage);
            }
        }


        public bool OnMessageArrived(ref Message m)
        {
            // Returns false while the broker is null; otherwise returns whatever the broker's
            // HandleMethodInvoke decides for the message.
            return mVirtualBroker != null && mVirtualBroker.HandleMethodInvoke(ref m);
        }

        /// <summary>
        /// Applies a new adapter info message. EnableXrayVision, IdentifyContainers and
        /// InDesignMode are OR-merged with the held values, so once set they stay true until a
        /// last-service disconnect clears the held info. For example, a second message with
        /// InDesignMode false keeps design mode on. Feature flags are refreshed, queued
        /// deserialization messages are replayed, and the bridge service is chosen last.
        /// </summary>
        private void OnAdapterInfoReceived(string adapterInfoPropsJson)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.OnAdapterInfoReceived";

            var newAdapterInfo = JsonConvert.DeserializeObject<AdapterInfoProperties>(adapterInfoPropsJson);
            if (mAdapterInfoProps != null)
            {
                // Keep flags that were already enabled by an earlier adapter info message.
                newAdapterInfo.EnableXrayVision = mAdapterInfoProps.EnableXrayVision || newAdapterInfo.EnableXrayVision;
                newAdapterInfo.IdentifyContainers = mAdapterInfoProps.IdentifyContainers || newAdapterInfo.IdentifyContainers;
                newAdapterInfo.InDesignMode = mAdapterInfoProps.InDesignMode || newAdapterInfo.InDesignMode;
            }

            mAdapterInfoProps = newAdapterInfo;
            // Example: InDesignMode true with EnableXrayVision false leaves serialization off, so
            // SerializeXrayJson rejects every save.
            mXraySerializationEnabled = mAdapterInfoProps.InDesignMode && mAdapterInfoProps.EnableXrayVision;

            HandleFeatureFlags();

            // Process any pending Xray deserialization messages that were queued
            // before UWA was connected
            var pendingMessages = new List<XrayDeserializationMessage>();
            lock (mPendingXrayDeserializationMessages)
            {
                // The queue is copied and cleared under the lock and processed outside it. Because
                // mAdapterInfoProps is already set at this point, HandleXrayDeserializationMessage
                // does not queue the messages again.
                pendingMessages = new List<XrayDeserializationMessage>(mPendingXrayDeserializationMessages);
                mPendingXrayDeserializationMessages.Clear();
            }

            if (pendingMessages.Count > 0)
            {
                Tracing.TraceInfo($"{CLASS_NAME}: {pendingMessages.Count} pending X-ray deserialization messages will be processed");

                foreach (var message in pendingMessages)
                {
                    // Replayed messages run before the bridge service below is chosen; the
                    // default-value send they make never uses the bridge service.
                    HandleXrayDeserializationMessage(message);
                }
            }

            lock (mBridgeServiceSyncLock)
            {
                // No Project to open
                if (!mAdapterInfoProps.InDesignMode && String.IsNullOrEmpty(mAdapterInfoProps.ProjectPath))
                {
                    mProjectXrayContentBridgeService = new RemoteRuntimeFileContentBridgeService(mBrowserSynchronization);
                }
                else if (Directory.Exists(mAdapterInfoProps.ProjectPath))
                {
                    mProjectXrayContentBridgeService = new DesignFileContentBridgeService(mAdapterInfoProps.ProjectPath, global::RaltaRix.EnvironmentProperties.ApplicationPath);
                }
                else
                {
                    // The ProjectPath is non-empty and does not exist.
                    mProjectXrayContentBridgeService = new RuntimeFileContentBridgeService(mAdapterInfoProps.ProjectPath);
                }
            }
        }

        /// <summary>
        /// Adapter info is cleared only when the last service goes away. The next adapter info
        /// message therefore starts fresh, without OR-merging the old flags, and deserialization
        /// messages queue again until it arrives.
        /// </summary>
        private void OnServiceDisconnected(IntPtr remoteProcessHwnd, bool lastServiceRemoved)
        {
            if (lastServiceRemoved)
            {
                mAdapterInfoProps = null;
            }
        }

        private void CheckStarted()
        {
            if (mBrowserSynchronization == null)
            {
                throw new ApplicationException("VirtualControlMessageHandler has not been started");
            }
        }

        /// <summary>
        /// Lookup and removal happen under one lock, so a given transaction id is handed to at most
        /// one reply.
        /// </summary>
        private ActiveInvoke GetAndRemoveWaitingInvoke(int transactionId)
        {
            ActiveInvoke activeInvoke = null;
            lock (mActiveWaitingInvokes)
            {
                if (mActiveWaitingInvokes.ContainsKey(transactionId))
                {
                    activeInvoke = mActiveWaitingInvokes[transactionId];
                    mActiveWaitingInvokes.Remove(transactionId);
                }
            }

            return activeInvoke;
        }

        /// <summary>
        /// Fire-and-forget invoke: transaction id 0 means no waiter is registered and any reply is
        /// ignored by HandleInvokeReply. A null arg becomes an empty Args array, and the broker id
        /// is cast from ulong to long for the message.
        /// </summary>
        private void SendInvokeMethod(IpcUri docUri, string invokeMethodName, string arg = null)
        {
            var args = arg == null ? new string[] { } : new string[] { arg };
            // TransactionId 0: no reply is expected from the extension
            var invokeMessage = new InvokeMethodMessage
            {
                MessageType = MessageType.InvokeMethod,
                TransactionId = 0,
                Method = invokeMethodName,
                Args = args,
                Uri = docUri,
                BrokerId = (long)docUri.BrokerId
            };
            StdOutWriter.Instance.WriteObject(invokeMessage);
        }

        /// <summary>
        /// Cheap shape test done before the real chunking: the first character must be '{', then
        /// "AdapterChecksums": must appear, then "Database": after it (both matched
        /// case-insensitively), then a '[' within the 20 characters starting where "Database":
        /// begins, and the text must end with '}'. On success, databaseArrayStartIndex points at
        /// that '['. Leading whitespace before the '{' makes the test fail.
        /// </summary>
        private static bool IsXrayDb(string json, out int databaseArrayStartIndex)
        {
            // Quicky-check if the json looks like an Xray db. We'll check it more thoroughly as we chunk it
            databaseArrayStartIndex = 0;

            if (String.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            // The count of 1 limits this search to index 0 alone.
            int next = json.IndexOf('{', 0, 1);
            if (next != -1)
            {

                // Xray db starts with AdapterChecksums
                next = json.IndexOf("\"AdapterChecksums\":", next, StringComparison.OrdinalIgnoreCase);
                if (next != -1)
                {
                    next = json.IndexOf("\"Database\":", next, StringComparison.OrdinalIgnoreCase);
                    if (next != -1)
                    {
                        next = json.IndexOf('[', next, 20);
                        if (next != -1)
                        {
                            databaseArrayStartIndex = next;
                            return json.EndsWith("}");
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Rejects text that fails IsXrayDb with an exception that the caller turns into a
        /// zero-count reply. It then tries the parsing, sorting chunker and falls back to the
        /// text-offset chunker if that one throws; the fallback reuses the array start index found
        /// by IsXrayDb.
        /// </summary>
        private void ChunkXrayDatabaseString(string jsonString, IpcUri docUri, string filePath)
        {
            int databaseArrayStartIndex;
            if (!IsXrayDb(jsonString, out databaseArrayStartIndex))
            {
                throw new ApplicationException("Invalid JSON X-ray database");
            }
            try
            {
                ChunkXrayDatabaseStringByTorrovioIdSort(jsonString, docUri, filePath);
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}.ChunkXrayDatabaseString: Failed to chunk Xray database by TorrovioId sort, falling back to byte-offset chunker. {e.GetType().Name}: {e.Message}");
                Tracing.TraceException(e);
                ChunkXrayDatabaseStringByByteOffset(jsonString, docUri, filePath, databaseArrayStartIndex);
            }
        }

        /// <summary>
        /// Parses the whole database, sorts the Database entries by TorrovioId and packs their
        /// compact JSON greedily into bracketed arrays no longer than BUFFER_SIZE where possible.
        /// The chunk count and compact AdapterChecksums are sent first, then each chunk in sorted
        /// order. An empty Database array sends count 0 and no chunks. A single entry longer than
        /// the buffer is still sent alone as its own chunk, after the error traces below.
        /// </summary>
        private void ChunkXrayDatabaseStringByTorrovioIdSort(string ghostListString, IpcUri docUri, string filePath)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.ChunkXrayDatabaseStringByTorrovioIdSort";

            JObject root = JObject.Parse(ghostListString);
            JArray databaseArray = root["Database"] as JArray;
            if (databaseArray == null)
            {
                throw new ApplicationException("Invalid JSON X-ray database: missing 'Database' array");
            }

            Tracing.TraceVerbose($"{CLASS_NAME}: Parsed Xray database with {databaseArray.Count} Ghost entries");

            int count = databaseArray.Count;

            var torrovioIds = new long[count];
            var tokens = new JToken[count];
            int n = 0;
            foreach (JToken ghost in databaseArray)
            {
                tokens[n] = ghost;
                torrovioIds[n] = TryGetTorrovioId(ghost, CLASS_NAME);
                n++;
            }
            // Array.Sort reorders tokens in step with their ids. Entries without a usable id carry
            // long.MaxValue and end up last; the relative order of equal ids is not guaranteed.
            Array.Sort(torrovioIds, tokens);

            var serializedGhosts = new string[count];
            for (int i = 0; i < count; i++)
            {
                serializedGhosts[i] = tokens[i].ToString(Formatting.None);
            }

            var chunks = new List<string>();
            var firstTorrovioIds = new List<long>();
            var lastTorrovioIds = new List<long>();

            var currentBuilder = new StringBuilder(BUFFER_SIZE);
            int currentCount = 0;
            long currentFirstTorrovioId = 0;
            long currentLastTorrovioId = 0;

            for (int i = 0; i < count; i++)
            {
                string ghostJson = serializedGhosts[i];
                long torrovioId = torrovioIds[i];

                if (ghostJson.Length + 2 > BUFFER_SIZE)
                {
                    Tracing.TraceError($"{CLASS_NAME}: Ghost TorrovioId={torrovioId} serialized length {ghostJson.Length} exceeds BUFFER_SIZE {BUFFER_SIZE}.");
                    Tracing.TraceError($"{CLASS_NAME}: Emitting TorrovioId={torrovioId} as oversized single-ghost chunk -- MessagingHost may exit when this chunk is sent.");
                }

                // Predicted chunk length if this ghost were appended: opening bracket, current
                // content, a comma when the chunk is not empty, the ghost, and the closing
                // bracket. Example: content of 799900 characters plus a 120-character ghost gives
                // 1 + 799900 + 1 + 120 + 1 = 800023, which exceeds 800000, so the current chunk is
                // closed and this ghost starts the next one.
                int estimatedLength = 1 + currentBuilder.Length + (currentCount > 0 ? 1 : 0) + ghostJson.Length + 1;
                // The currentCount > 0 test keeps an empty chunk from being emitted, so an
                // oversized ghost always becomes a chunk of its own rather than an empty chunk
                // followed by the ghost.
                if (currentCount > 0 && estimatedLength > BUFFER_SIZE)
                {
                    chunks.Add("[" + currentBuilder + "]");
                    firstTorrovioIds.Add(currentFirstTorrovioId);
                    lastTorrovioIds.Add(currentLastTorrovioId);
                    currentBuilder.Clear();
                    currentCount = 0;
                }

                if (currentCount > 0)
                {
                    currentBuilder.Append(',');
                }
                else
                {
                    // A fresh chunk records its first id here, used only for tracing the chunk's
                    // id range.
                    currentFirstTorrovioId = torrovioId;
                }

                currentBuilder.Append(ghostJson);
                currentLastTorrovioId = torrovioId;
                currentCount++;
            }

            if (currentCount > 0)
            {
                chunks.Add("[" + currentBuilder + "]");
                firstTorrovioIds.Add(currentFirstTorrovioId);
                lastTorrovioIds.Add(currentLastTorrovioId);
            }

            var foundXrayChunkCount = chunks.Count;
            Tracing.TraceVerbose($"{CLASS_NAME}: Sending {foundXrayChunkCount} sorted Ghost array chunks to document {docUri}");
            // Checksums come from the parsed root in compact form, or "{}" when the key is absent.
            var adapterChecksums = root[ADAPTER_CHECKSUMS_KEY]?.ToString(Formatting.None) ?? "{}";
            SendGhostArrayChunkCount(docUri, filePath, foundXrayChunkCount, adapterChecksums);

            for (int j = 0; j < foundXrayChunkCount; j++)
            {
                Tracing.TraceVerbose($"{CLASS_NAME}: Sending Ghost array chunk {j + 1} of {foundXrayChunkCount} " +
                    $"[FirstTorrovioId={firstTorrovioIds[j]}, LastTorrovioId={lastTorrovioIds[j]}]");
                SendInvokeMethod(docUri, "HandleSubsetGhostList", chunks[j]);
            }
        }

        /// <summary>
        /// Accepts only an integer-typed TorrovioId property. A missing property, a null token, a
        /// string or a floating-point value yields long.MaxValue, so that entry sorts after all
        /// valid ids.
        /// </summary>
        private static long TryGetTorrovioId(JToken token, string methodName)
        {
            JToken torrovioIdToken = token?["TorrovioId"];
            if (torrovioIdToken != null && torrovioIdToken.Type == JTokenType.Integer)
            {
                return (long)torrovioIdToken;
            }

            Tracing.TraceWarning($"{methodName}: Ghost entry missing or non-integer TorrovioId; sorting last");
            return long.MaxValue;
        }

        /// <summary>
        /// Fallback that splits the raw text without parsing it. Starting just after the Database
        /// array's '[', each step looks BUFFER_SIZE characters ahead, searches backwards from there
        /// for "TorrovioId" and then for "}," before it, and cuts just after that "},". The cut
        /// therefore falls at the end of a complete entry, and the next chunk starts after the
        /// comma. When the look-ahead passes the end of the text, the final offset is found by
        /// stepping back past the last two closing bracket or brace characters. If either backward
        /// search fails, the resulting exception propagates to HandleSendingGhostListMessage.
        /// </summary>
        private void ChunkXrayDatabaseStringByByteOffset(string jsonString, IpcUri docUri, string filePath, int databaseArrayStartIndex)
        {
            const string CLASS_NAME = "VirtualControlMessageHandler.ChunkXrayDatabaseStringByByteOffset";
            int jsonStringLength = jsonString.Length;
            Tracing.TraceVerbose($"{CLASS_NAME}: Chunking Xray database of length {jsonStringLength}");

            int jsonStringIndex = databaseArrayStartIndex + 1;
            List<int> offsets = new List<int>();
            offsets.Add(jsonStringIndex);
            int nextIndex = 0;
            while (jsonStringIndex < jsonStringLength)
            {
                nextIndex = jsonStringIndex + BUFFER_SIZE;
                if (nextIndex >= jsonStringLength)
                {
                    // Reading to the end of the file
                    int count = 0;
                    int lastIndex = jsonStringLength - 1;
                    while (count < 2 && lastIndex >= 0)
                    {
                        if (jsonString[lastIndex] == ']' || jsonString[lastIndex] == '}')
                        {
                            count++;
                        }
                        lastIndex--;
                    }
                    offsets.Add(lastIndex);
                    jsonStringIndex = jsonStringLength;
                }
                else
                {
                    // Find the last complete Ghost entry within the buffer.
                    nextIndex = GetValidLastIndex(jsonString, "TorrovioId", nextIndex);
                    nextIndex = GetValidLastIndex(jsonString, "},", nextIndex);
                    jsonStringIndex = nextIndex + 2; // skip the "}," characters
                    offsets.Add(jsonStringIndex);
                }
            }

            // Each neighbouring pair of offsets bounds one chunk, so n offsets produce n - 1
            // chunks.
            SendGhostArrayChunks(jsonString, docUri, filePath, offsets);
        }

        /// <summary>
        /// Sends the chunk count with checksums parsed from the full text, then cuts each chunk
        /// between consecutive offsets, dropping the character just before the next offset, and
        /// wraps it in brackets.
        /// </summary>
        private void SendGhostArrayChunks(string jsonString, IpcUri docUri, string filePath, List<int> offsets)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.SendGhostArrayChunks";

            var foundXrayChunkCount = offsets.Count - 1;
            Tracing.TraceVerbose($"{CLASS_NAME}: Sending {foundXrayChunkCount} Ghost array chunks to document {docUri}");

            // Send the count first. The extension is necessary to know when all have been received because the chunks could come back out of order.
            // Since the chunking is done after LZMA decompression, there might be differences between the AdapterChecksums in the ghostlist file
            // vs. what's serialized to disk, so we go ahead and parse out the AdapterChecksums value here.
            SendGhostArrayChunkCount(docUri, filePath, foundXrayChunkCount, GetAdapterChecksums(jsonString));

            for (var n = 0; n < foundXrayChunkCount; n++)
            {
                // Extract out the db chunk and package it as a valid json string
                var subsetGhostListJson = "[" + jsonString.Substring(offsets[n], offsets[n + 1] - offsets[n] - 1) + "]";
                Tracing.TraceVerbose($"{CLASS_NAME}: Sending Ghost array chunk {(n + 1)} of {foundXrayChunkCount}");
                SendInvokeMethod(docUri, "HandleSubsetGhostList", subsetGhostListJson);
            }
        }

        // Parses the AdapterChecksums value from the xray db json and returns the corresponding json string.
        private string GetAdapterChecksums(string jsonString)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.GetAdapterChecksums";

            // The result is "{}" when the input is empty, cannot be parsed or has no
            // AdapterChecksums key; otherwise it is the key's value as compact JSON. The whole
            // input is parsed, so for a ghost database this costs a full parse of the text.
            const string DEFAULT_VALUE = "{}";
            string adapterChecksums = DEFAULT_VALUE;
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    JObject fileContents = JObject.Parse(jsonString);
                    if (fileContents != null && fileContents.ContainsKey(ADAPTER_CHECKSUMS_KEY))
                    {
                        adapterChecksums = fileContents[ADAPTER_CHECKSUMS_KEY].ToString(Formatting.None);
                    }
                }
                catch (Exception e)
                {
                    Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} exception parsing {jsonString} into adapterChecksums.");
                    Tracing.TraceException(e);
                }
            }

            return adapterChecksums;
        }

        /// <summary>
        /// Turns a failed backward search into an ApplicationException that names the search text
        /// and position, so the chunker never continues with an index of -1.
        /// </summary>
        private int GetValidLastIndex(string text, string search, int startingOffset)
        {
            var index = text.LastIndexOf(search, startingOffset);

            if (index == -1)
            {
                throw new ApplicationException($"Could not find {search} searching backwards from position {startingOffset}");
            }

            return index;
        }

      
        /// <summary>
        /// Retrieve the XrayMaster for the specified componentID or create it if needed
        /// </summary>
        /// <param name="componentId">[in] ComponentId of the master to create</param>
        /// <param name="createFile">[in] Whether the master should be created if it does not exist</param>
        /// <param name="fileSearchResult">[out] result of searching for files</param>
        private Torrovio.Xray.XrayMaster ValidateXray(string componentId, bool createFile, out XrayFileSearchResult fileSearchResult)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.ValidateXray";

            // Every failure returns null, and the early returns before the lookup leave the result
            // as FilesNotFoundOrCreated. Checks run in order: adapter info present, X-ray enabled,
            // master opened or created, and then config loaded when the files were found or
            // created.
            XrayMaster xrayMasterFile = null;
            fileSearchResult = XrayFileSearchResult.FilesNotFoundOrCreated;

            if (mAdapterInfoProps == null)
            {
                Tracing.TraceInfo(CLASS_NAME + ": AdapterInfoProperties is null. Not connected to UWA.");
                return xrayMasterFile;
            }

            if (!mAdapterInfoProps.EnableXrayVision)
            {
                Tracing.TraceInfo(CLASS_NAME + ": Xray is disabled by the adapter");
                return xrayMasterFile;
            }

            XrayMaster master = null;
            // The lock keeps OnAdapterInfoReceived from swapping the bridge service while the
            // master is being opened through it.
            lock (mBridgeServiceSyncLock)
            {
                if (mProjectXrayContentBridgeService != null)
                {
                    master = XrayMaster.OpenOrCreateByComponentId(componentId, mProjectXrayContentBridgeService, mAdapterInfoProps.InDesignMode, createFile, out fileSearchResult);
                }
                else
                {
                    fileSearchResult = XrayFileSearchResult.FilesNotFoundOrCreated;
                    Tracing.TraceError($"{CLASS_NAME}: Failed to open master file.  Bridge Service is null for project path: {mAdapterInfoProps.ProjectPath}");
                }
            }

            // FilesNotFoundOrCreated or a null master both end the call. The result
            // FileCreationDelayed passes through, skips the config load and uses a default config
            // state instead.
            if (fileSearchResult == XrayFileSearchResult.FilesNotFoundOrCreated || master == null)
            {
                Tracing.TraceError(CLASS_NAME + ": Could not find or create master file at \"" + mAdapterInfoProps.ProjectPath + "\" with Component Id " + componentId);
                return xrayMasterFile;
            }

            // Re-load the config file if necessary
            if (fileSearchResult == XrayFileSearchResult.FilesFound || fileSearchResult == XrayFileSearchResult.FilesCreated)
            {
                if (!XrayConfig.Load(master))
                {
                    Tracing.TraceError(CLASS_NAME + ": Error loading config file \"" + master.ConfigurationFile + "\"");
                    return xrayMasterFile;
                }
            }

            // File creation is delayed, so default settings are used
            if (fileSearchResult == XrayFileSearchResult.FileCreationDelayed)
            {
                Tracing.TraceInfo(CLASS_NAME + ": using default XrayConfigState since file creation is delayed.");
                // Imports a newly constructed XrayConfigState into XrayConfig in place of loading
                // one from file.
                XrayConfig.ImportState(new XrayConfigState());
            }

            if (!mAdapterInfoProps.EnableXrayVision)
            {
                Tracing.TraceInfo(CLASS_NAME + ": Xray is disabled in XrayConfig");
                return xrayMasterFile;
            }

            xrayMasterFile = master;

            Tracing.TraceInfo(CLASS_NAME + ": Successfully found configuration files at \"" + mAdapterInfoProps.ProjectPath + "\"");
            Tracing.TraceInfo(CLASS_NAME + ": Config: \"" + master.ConfigurationFile +
                            "\", TAD: \"" + master.TypeAttributeDictionaryFile +
                            "\", XrayDB: \"" + master.ObjectIdentificationDatabaseFile + "\"");
            return xrayMasterFile;
        }

        /// <summary>
        /// Records the path for the broker and data type first, so it is stored even if reading or
        /// sending fails. DefaultValue sends empty checksums and payload without touching the
        /// bridge service. TAD content goes through the layered loader and is re-serialized, while
        /// other types are read as plain content. Checksums are extracted from the loaded JSON.
        /// Exceptions are traced and swallowed, so callers always continue with the next send.
        /// </summary>
        private void SendXrayDataToDocument(IpcUri docUri, string filePath, XrayDataType dataType)
        {
            var CLASS_NAME = "VirtualControlMessageHandler.SendXrayDataToDocument";

            try
            {
                UpdateXrayFilePathForBrokerId(docUri.BrokerId, dataType, filePath);
                // Don't check bridge service availability when XrayDataType is DefaultValue since the filePath is empty in this case.
                if(dataType == XrayDataType.DefaultValue)
                {
                    var fileContents = new XrayFileContents(dataType, filePath, "", "", true);
                    SendInvokeMethod(docUri, XRAY_DATA_HANDLER, JsonConvert.SerializeObject( fileContents ));
                    return;
                }

                string jsonData;
                if (dataType == XrayDataType.TAD)
                {
                    var loader = new LayeredFileDataLoader<Torrovio.Xray.TypeAttributeDictionary>(mProjectXrayContentBridgeService);
                    TypeAttributeDictionary data = loader.LoadData(filePath);
                    jsonData = loader.SerializeData(data);
                }
                else
                {
                    jsonData = mProjectXrayContentBridgeService.GetContent(filePath);
                }

                var contents = new XrayFileContents(dataType, filePath, GetAdapterChecksums(jsonData), jsonData, true);
                SendInvokeMethod(docUri, XRAY_DATA_HANDLER, JsonConvert.SerializeObject( contents ));
            }
            catch (Exception e)
            {
                Tracing.TraceError($"{CLASS_NAME}: {e.GetType()} exception sending {dataType} JSON data to method HandleXrayData for file \"{filePath}\"");
                Tracing.TraceException(e);
            }
        }

        /// <summary>
        /// The payload is just the count as decimal text; a count of 3 is sent as "3". The Db path
        /// is recorded so that later Db saves from this broker's control are accepted for the same
        /// path.
        /// </summary>
        private void SendGhostArrayChunkCount(IpcUri docUri, string filePath, int count, string adapterChecksums = "{}")
        {
            UpdateXrayFilePathForBrokerId(docUri.BrokerId, XrayDataType.Db, filePath);
            var contents = new XrayFileContents(XrayDataType.Db, filePath, adapterChecksums, string.Format("{0}", count), true);
            SendInvokeMethod(docUri, XRAY_DATA_HANDLER, JsonConvert.SerializeObject(contents));
        }
        /// <summary>
        /// Sets the path for one data type and keeps the broker's paths for other types; a broker
        /// seen for the first time gets a new inner dictionary.
        /// </summary>
        private void UpdateXrayFilePathForBrokerId(ulong brokerId, XrayDataType dataType, string filePath)
        {
            if (!mBrokerIdToXrayFilePath.TryGetValue(brokerId, out var dataTypeDictionary))
            {
                dataTypeDictionary = new ConcurrentDictionary<XrayDataType, string>();
            }

            dataTypeDictionary[dataType] = filePath;
            mBrokerIdToXrayFilePath[brokerId] = dataTypeDictionary;
        }

        /// <summary>
        /// Returns null when the broker or the data type has no recorded path, which
        /// SerializeXrayJson treats as grounds to abort.
        /// </summary>
        private string GetXrayFilePathForBrokerId(ulong brokerId, XrayDataType dataType)
        {
            string filePath = null;
            if (mBrokerIdToXrayFilePath.TryGetValue(brokerId, out var dataTypeDictionary))
            {
                dataTypeDictionary.TryGetValue(dataType, out filePath);
            }
            return filePath;
        }

        private void RemoveXrayFilePathsForBrokerId(ulong brokerId)
        {
            // Removing an unknown broker id has no effect.
            mBrokerIdToXrayFilePath.TryRemove(brokerId, out _);
        }
    }
}
