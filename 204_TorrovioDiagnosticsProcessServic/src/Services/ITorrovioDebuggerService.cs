/*
 * Starts a native debugger executable against one target process, then talks to it over a
 * named-pipe IPC server and gathers what it reports. StartDebugger checks the dump mode, finds the
 * target process and picks the 32- or 64-bit debugger exe to match it. It then opens a pipe server
 * named after the target's id and launches the exe with command-line arguments built by
 * DebuggerArguments. Console lines from the debugger and IPC messages it sends accumulate in lists
 * that callers read. A DumpInformation message reporting a collected dump adds the file path to
 * the task's DumpPaths. When the debugger exits, the tracked id is cleared and DebuggerExitEvent
 * is signalled. A client disconnect shuts down the pipe server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.IPC;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.IPC;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    /// <summary>
    /// Contact for the torrovio debugger service
    /// </summary>
    public interface ITorrovioDebuggerService
    {
        #region public_properties

        /// <summary>
        /// Gets the global debugger exit event
        /// </summary>
        ManualResetEvent DebuggerExitEvent { get; }

        /// <summary>
        /// Gets a flag representing whether a debugger is currently active or not.
        /// </summary>
        bool IsDebuggerRunning { get; }
        #endregion public_properties

        #region public_methods
        /// <summary>
        /// Starts the torrovio debugger instance against the given process
        /// </summary>
        /// <param name="taskProcess">process object to which dump service will attach and dump the process</param>
        /// <param name="dumpLocation">full path to which the dump file will be collected.</param>
        /// <returns>
        ///     True if the torrovio debugger process was started successfully loaded,
        ///     False otherwise.
        /// </returns>
        bool StartDebugger(DumpTaskProcess taskProcess, string dumpLocation);

        /// <summary>
        /// Stops the torrovio debugger instance if running currently
        /// </summary>
        void StopDebugger();

        /// <summary>
        /// Send a message to the debugger client via Ipc server functionality [between Dump Service and Debugger (native)]
        /// </summary>
        /// <param name="messageType">type/kind of message - DumpInformation, ConfigInformation,etc...</param>
        /// <param name="message">message to be send - op info, settings, etc...</param>
        /// <remarks>
        /// Messages are send via pub-sub model using named pipes. This functionality is utilized when dump service wants to send
        /// some settings / terminate the debugger operation / etc...
        /// </remarks>
        void SendMessage(MessageType messageType, string message);

        /// <summary>
        /// Gets a list of ipc messages sent to dump service by the native debugger.
        /// </summary>
        /// <returns>List of ipc messages</returns>
        /// <remarks>Native debugger will send dump information via this model. Dump service can choose to expose this data over a UI</remarks>
        ICollection<IpcMessage> DebuggerIpcMessages();

        /// <summary>
        /// Gets a list of messages printed to console by the debugger during execution.
        /// </summary>
        /// <returns>
        /// List of console output lines
        /// </returns>
        /// <remarks>
        /// All console output from native debugger will be available in this collection. We will parse these console outputs to gather required information (Dump/OP info)
        /// and this enables us to present the information to user over a UI.
        /// </remarks>
        ICollection<string> DebuggerConsoleMessages();

        #endregion public_methods
    }

    /// <summary>
    /// Registered as transient, so each resolved instance tracks at most one debugger process, one
    /// pipe server and one task of its own.
    /// </summary>
    [Service(typeof(ITorrovioDebuggerService), ServiceType.Transient)]
    public class TorrovioDebuggerService : ITorrovioDebuggerService
    {
        /// <summary>
        /// Defines max time to wait for the debugger process to exit
        /// </summary>
        private const int MAX_WAIT_TIME_FOR_DEBUGGER_EXIT = 5000; //ms

        /// <summary>
        /// Holds the debugger process Id
        /// </summary>
        private int mDebuggerProcessId;

        /// <summary>
        /// List of messages printed by the debugger
        /// </summary>
        private ICollection<string> mDebuggerConsoleMessages;

        /// <summary>
        /// List of Ipc messages received from debugger (native)
        /// </summary>
        private ICollection<IpcMessage> mDebuggerClientIpcMessages;

        /// <summary>
        /// IIpcPipeServer instance
        /// <remarks>Maintains the ipc connection with debugger exe </remarks>
        /// </summary>
        private IIpcPipeServer mCurrentPipeServer;

        /// <summary>
        /// Dump task process object
        /// </summary>
        private DumpTaskProcess mTaskProcess;

        /// <summary>
        /// DEBUGGER_32BIT_EXE_NAME constant
        /// </summary>
        private readonly string DEBUGGER_32BIT_EXE_NAME = "Torrovio.Diagnostics.Debugger.exe";

        /// <summary>
        /// DEBUGGER_64BIT_EXE_NAME constant
        /// </summary>
        private readonly string DEBUGGER_64BIT_EXE_NAME = "Torrovio.Diagnostics.Debugger64.exe";

        /// <summary>
        /// IpcServer instance
        /// </summary>
        private readonly IIpcPipeServer mIpcPipeServer;

        /// <summary>
        /// PathService instance
        /// </summary>
        private readonly IPathService mPathService;

        /// <summary>
        /// ApplicationProcessService instance
        /// </summary>
        private readonly IApplicationProcessService mApplicationProcessService;

        /// <summary>
        /// FileSystemService instance
        /// </summary>
        private readonly IFileSystemService mFileSystemService;

        /// <summary>
        /// FileLoggerService instance
        /// </summary>
        private readonly IFileLoggerService mFileLoggerService;

        #region properties

        /// <summary>
        /// Set by SetPipeName to BASE_PIPE_NAME followed by "_" and the target's process id. The
        /// same name opens the server, and the debugger receives it with
        /// NATIVE_CLIENT_PIPE_APPENDER in front.
        /// </summary>
        private string PipeName { get; set; }

        /// <summary>
        /// Gets the global debugger exit event
        /// </summary>
        public ManualResetEvent DebuggerExitEvent { get; }

        /// <summary>
        /// Gets a flag representing whether a debugger is currently active or not.
        /// </summary>
        public bool IsDebuggerRunning { get; private set; }

        #endregion properties

        /// <summary>
        /// Torrovio Debugger service Constructor.
        /// </summary>
        /// <param name="ipcPipeServer">IIpcPipeServer param</param>
        /// <param name="pathService">IPathService param</param>
        /// <param name="applicationProcessService">IApplicationProcessService param</param>
        /// <param name="fileSystemService">IFileSystemService param</param>
        /// <param name="fileLoggerService">IFileLoggerService param</param>
        public TorrovioDebuggerService(IIpcPipeServer ipcPipeServer,
                                    IPathService pathService,
                                    IApplicationProcessService applicationProcessService,
                                    IFileSystemService fileSystemService,
                                    IFileLoggerService fileLoggerService)
        {
            mIpcPipeServer = ipcPipeServer;
            mPathService = pathService;
            mApplicationProcessService = applicationProcessService;
            mFileSystemService = fileSystemService;
            mFileLoggerService = fileLoggerService;

            // Both message lists start empty and are only ever appended to. Callers get these same
            // instances through DebuggerConsoleMessages and DebuggerIpcMessages.
            mDebuggerClientIpcMessages = new List<IpcMessage>();
            mDebuggerConsoleMessages = new List<string>();
            // Created unsignalled. It is set when the debugger exits and is never reset in this
            // class, so it stays signalled once a debugger has ended.
            DebuggerExitEvent = new ManualResetEvent(false);
            IsDebuggerRunning = false;
        }

        #region public_methods
        /// <summary>
        /// Starts the torrovio debugger instance against the given process
        /// </summary>
        /// <param name="taskProcess">process object to which dump service will attach and dump the process</param>
        /// <param name="dumpLocation">full path to which the dump file will be collected.</param>
        /// <returns>
        /// True if the torrovio debugger process was started successfully loaded,
        /// False otherwise.
        /// </returns>
        public bool StartDebugger(DumpTaskProcess taskProcess, string dumpLocation)
        {
            // The task is kept so the IPC handler can add dump paths that the debugger reports
            // while it runs.
            mTaskProcess = taskProcess;
            TorrovioDebuggerService.DebuggerArguments debuggerArguments;
            var dumpMode = taskProcess.DumpMode;

            // Only DumpNow and DumpOnCrash can be turned into debugger arguments. Any other mode
            // throws before any state is changed.
            if (!(dumpMode is DumpMode.DumpNow or DumpMode.DumpOnCrash))
            {
                throw new ApplicationException($"Cannot start TorrovioDebugger. Unrecognized mode {dumpMode}");
            }

            // A non-zero id means a debugger started by this instance has not yet raised its exit
            // event, which is the only place the id is set back to 0.
            if (mDebuggerProcessId > 0)
            {
                throw new ApplicationException($"Only a single debugger instance is allowed, {mDebuggerProcessId} is already being debugged");
            }

            // The pipe name must be set before the arguments are built, because IpcPipeName is
            // made from it.
            SetPipeName(taskProcess.Id);
            debuggerArguments = new TorrovioDebuggerService.DebuggerArguments
            {
                DumpMode = dumpMode,
                DebugProcessName = taskProcess.Name,
                DebugProcessId = taskProcess.Id,
                IpcPipeName = IpcPipeServer.NATIVE_CLIENT_PIPE_APPENDER + PipeName,
                DumpLocation = dumpLocation
            };

            Process processToDebug;
            string debuggerExePath;

            //find the process to debug
            try
            {
                // GetProcessById throws ArgumentException when no process with that id is running.
                // That case is logged as "not running", any other failure is logged with the full
                // arguments, and both return false.
                processToDebug = Process.GetProcessById(debuggerArguments.DebugProcessId);
            }
            catch (Exception ex)
            {
                if (ex is ArgumentException)
                {
                    mFileLoggerService.Error($"{debuggerArguments.DebugProcessName}:{debuggerArguments.DebugProcessId} process is not running");
                }
                else
                {
                    mFileLoggerService.Error("Error while finding the process with args:" + debuggerArguments.ToCliArgs(), ex);
                }

                return false;
            }

            //check if the debugger exe exists at the expected location
            debuggerExePath = BuildDebuggerExePath(processToDebug, TorrovioDebuggerService.FindBy.EXECUTING_ASSEMBLY);

            if (!mFileSystemService.FileExists(debuggerExePath))
            {
                mFileLoggerService.Warn(debuggerExePath + " not found");
                //check other known locations where the debugger exe is found
                debuggerExePath = BuildDebuggerExePath(processToDebug, TorrovioDebuggerService.FindBy.CURRENT_DIRECTORY);//check current folder
                if (!mFileSystemService.FileExists(debuggerExePath))
                {

                    //debugger exe not found..

                    mFileLoggerService.Error(debuggerExePath + " not found");
                    throw new FileNotFoundException(debuggerExePath + " not found");
                }
            }

            mFileLoggerService.Debug("Debugger exe found at " + debuggerExePath);

            //start ipc server to talk to the debugger
            if (!StartIpcServer())
            {
                mFileLoggerService.Error($"Failure to start IpcServer instance for {debuggerArguments.DebugProcessName} with Id:{debuggerArguments.DebugProcessId}");

                throw new ApplicationException("Failure to start an IpcServer instance");
            }

            //just start the debugger exe with required args
            Process debuggerProcess = new()
            {
                StartInfo =
                    {
                        FileName = debuggerExePath,
                        Arguments = debuggerArguments.ToCliArgs(),
                        UseShellExecute = false,
                        RedirectStandardOutput = true
                    },
                EnableRaisingEvents = true
            };
            // Process.Start returns false when no new process was started. In that case no id is
            // recorded and the pipe server started above is left running.
            if (!debuggerProcess.Start())
            {
                mFileLoggerService.Error("Failed to start debugger with args " + debuggerArguments.ToCliArgs());
                return false;
            }

            //record the debugger process id to the ipcserver client
            mCurrentPipeServer.ExpectedClientProcessId = debuggerProcess.Id;

            //start listening for debugger console output
            SubscriberDebuggerEvents(debuggerProcess);
            // Asynchronous reading starts after the handlers are attached, so no early console
            // line reaches the process without a subscriber.
            debuggerProcess.BeginOutputReadLine();

            //store the debugger process Id for further correspondence
            mDebuggerProcessId = debuggerProcess.Id;
            // IsDebuggerRunning stays true until OnDebuggerProcessExit clears it.
            IsDebuggerRunning = true;
            return true;
        }

        /// <summary>
        /// Stops the torrovio debugger instance if running currently
        /// </summary>
        public void StopDebugger()
        {
            // Nothing to stop when no debugger is tracked, i.e. none was started or the last one
            // already exited.
            if (mDebuggerProcessId <= 0)
            {
                return;
            }

            try
            {
                Process debuggerProcess = Process.GetProcessById(mDebuggerProcessId);
                // First asks the process to close its main window, then waits up to
                // MAX_WAIT_TIME_FOR_DEBUGGER_EXIT (5000 ms) before killing it.
                debuggerProcess.CloseMainWindow();
                var exited = debuggerProcess.WaitForExit(MAX_WAIT_TIME_FOR_DEBUGGER_EXIT);

                //try to kill if the debugger process hasn't exited
                if (!exited)
                {
                    // HasExited is checked again because the process may end between the timed
                    // wait and the kill.
                    if (!debuggerProcess.HasExited)
                    {
                        debuggerProcess.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // ArgumentException from GetProcessById means the tracked id no longer names a
                // running process. The id itself is only reset by the exit handler.
                if (ex is ArgumentException)
                {
                    mFileLoggerService.Error($"{mDebuggerProcessId} process is not running");
                }
                else
                {
                    mFileLoggerService.Error("Error stopping the debugger process", ex);
                }
            }
        }

        /// <summary>
        /// Send a message to the debugger client via Ipc server functionality [between Dump Service and Debugger (native)]
        /// </summary>
        /// <param name="messageType">type/kind of message - DumpInformation, ConfigInformation,etc...</param>
        /// <param name="message">message to be send - op info, settings, etc...</param>
        /// <remarks>
        /// Messages are send via pub-sub model using named pipes. This functionality is utilized when dump service wants to send
        /// some settings / terminate the debugger operation / etc...
        /// </remarks>
        public void SendMessage(MessageType messageType, string message)
        {
            // Wraps the type and text in an IpcMessage and sends it on the server created by
            // StartIpcServer. That server exists only after a successful StartDebugger.
            var ipcMessage = new IpcMessage()
            {
                MessageType = messageType,
                Message = message
            };
            mCurrentPipeServer.SendMessage(ipcMessage);
        }

        /// <summary>
        /// Gets a list of ipc messages sent to dump service by the native debugger.
        /// </summary>
        /// <returns>List of ipc messages</returns>
        /// <remarks>Native debugger will send dump information via this model. Dump service can choose to expose this data over a UI</remarks>
        public ICollection<IpcMessage> DebuggerIpcMessages()
        {
            // Returns the live list itself, so messages that arrive later appear in the collection
            // the caller already holds.
            return mDebuggerClientIpcMessages;
        }

        /// <summary>
        /// Gets a list of messages printed to console by the debugger during execution.
        /// </summary>
        /// <returns>
        /// List of console output lines
        /// </returns>
        /// <remarks>
        /// All console output from native debugger will be available in this collection. We will parse these console outputs to gather required information (Dump/OP info)
        /// and this enables us to present the information to user over a UI.
        /// </remarks>
        public ICollection<string> DebuggerConsoleMessages()
        {
            // Returns the live list of non-empty console lines, in the order they arrived.
            return mDebuggerConsoleMessages;
        }
        #endregion public_methods
        #region nested_types
        /// <summary>
        /// Holds the values passed to the debugger and formats them as its command line.
        /// </summary>
        private class DebuggerArguments
        {
            #region properties
            public int DebugProcessId { get; set; }

            public string? DebugProcessName { get; set; }

            public DumpMode DumpMode { get; set; }

            public string? DumpLocation { get; set; }

            public string? IpcPipeName { get; set; }
            #endregion properties

            #region public_methods
            /// <summary>
            /// Example: DumpNow, pid 1234, location C:\d\a.dmp and pipe P give -DumpNow -pid 1234
            /// -o "C:\d\a.dmp" -ipc "P". The mode is written as its enum name after a single dash.
            /// </summary>
            public string ToCliArgs()
            {
                System.Text.StringBuilder args = new();
                args.Append($"-{DumpMode} ");
                args.Append($"-pid {DebugProcessId} ");
                args.Append($"-o {SanitizePath(DumpLocation)} ");
                args.Append($"-ipc {SanitizePath(IpcPipeName)}");

                return args.ToString();
            }
            #endregion public_methods

            /// <summary>
            /// Adds a double quote only on each side that lacks one, so "x becomes "x" and an
            /// already quoted value is returned unchanged.
            /// </summary>
            private static string SanitizePath(string? argument)
            {
                const string DOUBLE_QUOTE = "\"";
                string retValue = argument;
                if (!argument!.StartsWith(DOUBLE_QUOTE))
                {
                    retValue = retValue.Insert(0, DOUBLE_QUOTE);
                }

                if (!argument.EndsWith(DOUBLE_QUOTE))
                {
                    retValue += DOUBLE_QUOTE;
                }

                return retValue;
            }
        }

        /// <summary>
        /// Selects which folder BuildDebuggerExePath searches for the debugger executable.
        /// </summary>
        private enum FindBy
        {
            EXECUTING_ASSEMBLY,
            CURRENT_DIRECTORY
        }
        #endregion nested_types
        #region private_methods
        /// <summary>
        /// Uses the path Service to correctly locate debugger exe using executing assembly or current working directory.
        /// </summary>
        /// <param name="processToDebug">Process instance</param>
        /// <param name="findBy">path operation as type FindBy</param>
        /// <returns> full path of debugger exe</returns>
        private string BuildDebuggerExePath(Process processToDebug, FindBy findBy)
        {
            try
            {
                switch (findBy)
                {
                    case FindBy.EXECUTING_ASSEMBLY:
                        {
                            var currentExecutablePath = mPathService.GetAssemblyLocation(Assembly.GetExecutingAssembly());
                            return mPathService.CombinePath(currentExecutablePath,
                                                            mApplicationProcessService.Is64BitProcess(processToDebug)
                                                                ? DEBUGGER_64BIT_EXE_NAME
                                                                : DEBUGGER_32BIT_EXE_NAME);
                        }
                    case FindBy.CURRENT_DIRECTORY:
                        return mPathService.CombinePath(Directory.GetCurrentDirectory(),
                         mApplicationProcessService.Is64BitProcess(processToDebug)
                            ? DEBUGGER_64BIT_EXE_NAME
                            : DEBUGGER_32BIT_EXE_NAME);
                    default:
                        throw new ArgumentException($"Unknown arg: '{findBy}'", nameof(findBy));
                }
            }
            catch (Exception ex)
            {
                mFileLoggerService.Error("Failed to build the Debugger exe path", ex);
                return null;
            }
        }

        /// <summary>
        /// Instantiates an Ipc server for the debugger.
        /// </summary>
        /// <returns>
        /// True if the pipe server was started, false otherwise.
        /// </returns>
        /// <remarks> Debugger client and Ipc server communicates over named pipes </remarks>
        private bool StartIpcServer()
        {
            // Only one server per instance. If a server field is already set, start fails and
            // StartDebugger throws.
            if (mCurrentPipeServer != null)
            {
                mFileLoggerService.Error("An instance of IpcServer has already been started");
                return false;
            }

            mCurrentPipeServer = mIpcPipeServer;
            // Handlers are attached before the server starts so that no connect or message event
            // fires without them.
            SubscribePipeServerEvents();
            if (!mCurrentPipeServer.StartPipeServer(PipeName, IpcPipeServer.MAX_PIPE_CLIENTS))
            {
                // On failure the handlers are removed and the field cleared, leaving the instance
                // as it was before the call.
                UnsubscribePipeServerEvents();
                mCurrentPipeServer = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the Ipc server pipe
        /// </summary>
        private void StopIpcServer()
        {
            // Logs and returns when no server was ever started by this instance.
            if (mCurrentPipeServer == null)
            {
                mFileLoggerService.Error("There are no pipe server running associated with debugger instance");
                return;
            }

            // Handlers are detached before stopping, so no further events from this server reach
            // this instance.
            UnsubscribePipeServerEvents();
            mCurrentPipeServer.StopPipeServer();
        }

        /// <summary>
        /// ipc server events subscribers methods
        /// </summary>
        /// ipc events - client connected
        ///            - client disconnected
        ///            - client message received
        private void SubscribePipeServerEvents()
        {
            mCurrentPipeServer.IpcClientConnectedEvent += OnIpcClientConnected;
            mCurrentPipeServer.IpcClientDisconnectedEvent += OnIpcClientDisconnected;
            mCurrentPipeServer.IpcMessageReceivedEvent += OnIpcClientMessageReceived;
        }

        /// <summary>
        /// unsubscriber methods for ipc server events
        /// </summary>
        /// ipc events - client connected
        ///            - client disconnected
        ///            - client message received
        private void UnsubscribePipeServerEvents()
        {
            mCurrentPipeServer.IpcClientConnectedEvent -= OnIpcClientConnected;
            mCurrentPipeServer.IpcClientDisconnectedEvent -= OnIpcClientDisconnected;
            mCurrentPipeServer.IpcMessageReceivedEvent -= OnIpcClientMessageReceived;
        }

        /// <summary>
        /// Subscribers methods for debugger process events
        /// </summary>
        /// Subscribed events:
        /// console output event
        /// debugger process exit event
        /// <param name="debuggerProcess">Process object</param>
        private void SubscriberDebuggerEvents(Process debuggerProcess)
        {
            debuggerProcess.OutputDataReceived += OnOutputMessageReceived;
            debuggerProcess.Exited += OnDebuggerProcessExit;
        }

        /// <summary>
        /// unsubscribers method for debugger process events
        /// </summary>
        /// Subscribed events:
        /// console output event
        /// debugger process exit event
        /// <param name="debuggerProcess">Process object</param>
        private void UnsubscribeDebuggerEvents(Process debuggerProcess)
        {
            debuggerProcess.OutputDataReceived -= OnOutputMessageReceived;
            debuggerProcess.Exited -= OnDebuggerProcessExit;
        }

        ///<summary>
        /// An event triggered when the debugger outputs a message to its console
        ///</summary>
        ///<param name="sender">process from which the event is triggered</param>
        ///<param name="e">data event args</param>
        private void OnOutputMessageReceived(object sender, DataReceivedEventArgs e)
        {
            // Null or empty lines are skipped. A null Data value marks the end of the redirected
            // stream.
            if (string.IsNullOrEmpty(e.Data))
            {
                return;
            }

            mFileLoggerService.Debug(e.Data);
            mDebuggerConsoleMessages.Add(e.Data);
        }

        ///<summary>
        /// An event triggered when the debugger process exits.
        ///</summary>
        ///<param name="sender">process from which the event is triggered</param>
        ///<param name="e">event args</param>
        private void OnDebuggerProcessExit(object sender, EventArgs e)
        {
            // Only a Process sender can be unsubscribed. Any other sender leaves the state
            // unchanged and the event unsignalled.
            if (sender is not Process debuggerProcess)
            {
                return;
            }

            UnsubscribeDebuggerEvents(debuggerProcess);
            IsDebuggerRunning = false;
            mFileLoggerService.Debug($"Debugger {mDebuggerProcessId} has exited");
            // Clearing the id allows the next StartDebugger call and makes StopDebugger a no-op.
            mDebuggerProcessId = 0;

            // Waiters on DebuggerExitEvent are released only after the running flag and id have
            // been cleared.
            DebuggerExitEvent.Set();
        }
        #region event_delegates
        /// <summary>
        /// called when message is received from debuggee
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="messageReceivedArgs">event args, with the messag sent by debugger</param>
        private void OnIpcClientMessageReceived(object sender, IpcPipeServer.IpcClientMessageReceivedArgs messageReceivedArgs)
        {
            var message = messageReceivedArgs.Message;
            // A message with no payload is neither handled nor stored.
            if (message == null)
            {
                return;
            }

            //process based on the type of message received from debuggee
            if (message.MessageType == MessageType.DumpInformation)
            {
                //read the dump information from the message
                var dumpMessage = DumpInformationMessage.FromJson(message.Message);

                if (dumpMessage.IsDumpCollected != null)
                {
                    if (dumpMessage.IsDumpCollected.Value)
                    {
                        mTaskProcess.DumpPaths.Add(dumpMessage.FilePath);
                    }
                }
            }

            // Every non-null message is stored, whatever its type, after any dump path has been
            // recorded.
            lock (sIpcLockObject)
            {
                AddToDebuggerClientIpcMessages(message);
            }
        }

        /// <summary>
        /// A static lock, so it is shared by every instance of this service, not held per debugger.
        /// </summary>
        private static readonly object sIpcLockObject = new();

        /// <summary>
        /// called when a client connects to the server
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="ipcClientConnectedArgs">event args, with the serverId on which the ClientConnect event was received</param>
        private void OnIpcClientConnected(object sender, IpcPipeServer.IpcClientConnectedArgs ipcClientConnectedArgs)
        {
            // Events are logged only when the sender is the concrete IpcPipeServer type.
            if (!(sender is IpcPipeServer))
            {
                return;
            }

            mFileLoggerService.Debug("New Client connected:" + ipcClientConnectedArgs.ServerId, LogCategories.Common);
        }

        /// <summary>
        /// called when a client disconnects from the server
        /// </summary>
        /// <param name="sender">object sending the event</param>
        /// <param name="ipcClientDisconnectedArgs">event args, with the serverId on which the client-disconnect event was received</param>
        private void OnIpcClientDisconnected(object sender, IpcPipeServer.IpcClientDisconnectedArgs ipcClientDisconnectedArgs)
        {
            if (!(sender is IpcPipeServer))
            {
                return;
            }

            mFileLoggerService.Debug("Client disconnected:" + ipcClientDisconnectedArgs.ServerId, LogCategories.Common);
            // When the debugger's pipe client disconnects, this instance stops its pipe server and
            // detaches from its events.
            StopIpcServer();
        }
        #endregion event_delegates
        #region ipc_messages

        /// <summary>
        /// Stores the received ipc message from debugger (native) into a list
        /// </summary>
        /// <param name="message">ipc message object</param>
        private void AddToDebuggerClientIpcMessages(IpcMessage message)
        {
            mDebuggerClientIpcMessages.Add(message);
        }
        #endregion ipc_messages
        #region property_methods

        private void SetPipeName(int debugProcessId)
        {
            PipeName = $"{IpcPipeServer.BASE_PIPE_NAME}_{debugProcessId}";
        }
        #endregion property_methods
        #endregion private_methods
    }
}
