/*
 * Launches a side-by-side 19.1 messaging host child process and relays framed byte messages to and
 * from it over a named pipe. Start locates the executable and opens a single-instance pipe server
 * named after this process. It then has PipeReader19_1 wait for a connection and launches the
 * child with the pipe and stop-event names on its command line. Frames come back through
 * OnMessageRead and MessagingHostMessageRead, and go out through WriteHeaderMessageToChild. Stop
 * waits briefly for the child's stop event, stops the reader, and kills a child that did not
 * signal. Start and Stop serialize on mLock.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Security.Principal;
using System.Threading;

namespace Torrovio.Web.MessagingHost.Runtime19_1
{
    /// <summary>
    /// Receives the 4-byte length header and the payload exactly as read from the pipe.
    /// </summary>
    public delegate void MessagingHostMessageDelegate(byte[] header, byte[] message);

    public class MessagingHost19_1
    {
        private const string ClassName = nameof(MessagingHost19_1);

        private const string MESSAGING_HOST_19_1_EXE_NAME = "RaltaRix.Translators.Web.MessagingHost.exe";
        private const string MESSAGING_HOST_19_1_DIR_NAME = "MessagingHost_19.1";

        private const string BROWSER_EXTENSION_ENV_VAR = "TORROVIO_PRODUCT_BROWSEREXTENSION";
        private const string STUDIO_ENV_VAR_19_1 = "TORROVIO_STUDIO_PATH";
        private const string RUNTIME_ENV_VAR_19_1 = "TORROVIO_PRODUCT_RUNTIME";

        private const string PARENT_NAME_BASE = "Parent_";
        private const string COMMAND_LINE_MONIKER = "TorrovioMessagingHostChild";
        private const string COMMAND_LINE_BROWSER_TYPE_TOKEN = "browserType:";
        private const string COMMAND_LINE_PIPE_NAME_TOKEN = "server:";
        private const int MESSAGING_HOST_19_1_PROCESS_START_TIMEOUT = 30000;

        private const string COMMAND_LINE_CHILD_HOST_STOPPED_EVENT_TOKEN = "childStoppedEvent:";
        /// <summary>
        /// This is the base name of the stop event. Start and Stop append '_' and the child's
        /// process id to it, while the command line passes only the base name.
        /// </summary>
        private const string MESSAGING_HOST_19_1_STOP_EVENT = "Global\\torrovio_191_MessagingHostStop";
        private const int CHILD_PROCESS_STOP_TIMEOUT_MS = 5000;
        /// <summary>
        /// This event is raised on the reader thread, not the caller's, once for each frame read
        /// from the child.
        /// </summary>
        public event MessagingHostMessageDelegate MessagingHostMessageRead;

        private Process mMessagingHost19_1;
        /// <summary>
        /// Guards the process field across Start, Stop and IsRunning. C# locks are reentrant, which
        /// is why Start can read IsRunning while already holding this lock.
        /// </summary>
        private object mLock = new object();
        private PipeReader19_1 mChildReader;
        private global::RaltaRix.Adapters.Web.Universal.Service.BrowserType mBrowserType;
        private int mParentProcessId;
        private NamedPipeServerStream mPipe; 

        public MessagingHost19_1(global::RaltaRix.Adapters.Web.Universal.Service.BrowserType browserType)
        {
            mBrowserType = browserType;
            // Captured once here because it names the pipe, giving each parent process its own
            // pipe name.
            mParentProcessId = Process.GetCurrentProcess().Id;
        }

        public bool IsRunning
        {
            get
            {
                lock (mLock)
                {
                    return (mMessagingHost19_1 != null && !mMessagingHost19_1.HasExited);
                }
            }
        }

        public NamedPipeServerStream Pipe
        {
            get
            {
                return mPipe;
            }
        }

        public bool Start()
        {
            const string METHOD_NAME = ClassName + ".Start";

            lock (mLock)
            {
                // Refuses to start whenever PreviousInstanceRunning finds matching processes, no
                // matter which parent launched them.
                if (PreviousInstanceRunning)
                {
                    throw new InvalidOperationException("Previously-started 19.1 MessagingHost is still running");
                }
                if (IsRunning)
                {
                    throw new InvalidOperationException("19.1 MessagingHost started by this class is already running");
                }

                try
                {
                    mMessagingHost19_1 = null;
                    string messagingHost19_1Location = MessagingHost19_1Location;

                    // A null location means no 19.1 install or executable was found; Start then
                    // returns false without creating a pipe.
                    if (messagingHost19_1Location != null)
                    {
                        Tracing.TraceInfo(METHOD_NAME, "Creating named pipe server");

                        // The pipe is created before the reader and the child, so the child has a
                        // server to connect to as soon as it runs.
                        mPipe = new NamedPipeServerStream(ParentServerPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                        // The reader's Start returns only once its thread is running, and that
                        // thread then blocks waiting for the child to connect.
                        mChildReader = new PipeReader19_1(this);
                        mChildReader.Start();

                        Tracing.TraceInfo(METHOD_NAME, "Starting 19.1 MessagingHost at " + messagingHost19_1Location);

                        // Start the 19.1 process
                        ProcessStartInfo startInfo = new ProcessStartInfo(messagingHost19_1Location)
                        {
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            Arguments = CommandLine,
                        };

                        // create the 19.1 MessagingHost process
                        mMessagingHost19_1 = Process.Start(startInfo);

                        // Success needs both a connection within 30000 ms and the child still
                        // alive, so a child that connects and exits at once counts as a failure.
                        if (mChildReader.WaitForConnection(MESSAGING_HOST_19_1_PROCESS_START_TIMEOUT) && IsRunning)
                        {
                            Tracing.TraceInfo(METHOD_NAME, string.Format("19.1 MessagingHost started with process Id {0}", mMessagingHost19_1.Id));
                            // Creates an unsignaled manual-reset event named from the stop-event
                            // base, '_' and the child pid, which is the same name Stop opens
                            // later.
                            EventWaitHandle childHostStoppedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, string.Format("{0}_{1}", MESSAGING_HOST_19_1_STOP_EVENT, mMessagingHost19_1.Id));
                            return true;
                        }

                        Tracing.TraceError(METHOD_NAME, "19.1 MessagingHost stopped unexpectedly");
                        // Kills the child if it is still running, stops the reader and clears both
                        // fields, then falls through to return false.
                        CleanupFailedStart();
                    }
                    else
                    {
                        Tracing.TraceInfo(METHOD_NAME, "19.1 MessagingHost was not found");
                    }
                }
                catch(Exception ex)
                {
                    Tracing.TraceError(METHOD_NAME, ex.GetType().Name + " starting 19.1 MessagingHost");
                    Tracing.TraceException(ex);

                    // Any exception, including one from Process.Start or the pipe constructor, is
                    // traced and turned into a false return after cleanup.
                    CleanupFailedStart();
                }
            }

            return false;
        }

        public void Stop()
        {
            const string METHOD_NAME = ClassName + ".Stop";
            lock (mLock)
            {
                // With no tracked child there is nothing to do, so calling Stop before Start or a
                // second time does nothing.
                if (mMessagingHost19_1 == null)
                {
                    return;
                }

                // stop the child process
                bool signaled = false;
                try
                {
                    // Example: for child pid 4321 the name ends in _4321. If no such event exists,
                    // the exception is traced and signaled stays false.
                    EventWaitHandle childHostStoppedEvent = EventWaitHandle.OpenExisting(string.Format("{0}_{1}", MESSAGING_HOST_19_1_STOP_EVENT, mMessagingHost19_1.Id));
                    signaled = childHostStoppedEvent.WaitOne(CHILD_PROCESS_STOP_TIMEOUT_MS);
                }
                catch (Exception ex)
                {
                    Tracing.TraceException(ex);
                }

                Tracing.TraceInfo(METHOD_NAME, string.Format("Stopping 19_1 MessagingHost with process id of {0}. The stop event was signaled: {1}", mMessagingHost19_1.Id, signaled));

                // Stopping the reader closes the pipe and joins its thread, and this happens
                // before any kill.
                mChildReader?.Stop();
                // Only an unsignaled or unopened stop event leads to Kill; a child that signaled
                // is left to exit by itself.
                if (!signaled)
                {
                    // The MessageReaderThread may not stop and the process may not exit, so kill the process when it has not stopped.
                    // This keeps the process from continuing as an orphaned process when it is stopped in this manner
                    if (mMessagingHost19_1?.HasExited == false)
                    {
                        mMessagingHost19_1?.Kill();
                    }
                }

                // Dropping the reference makes IsRunning false at once, even if a signaled child
                // has not exited yet.
                mMessagingHost19_1 = null;
            }
        }

        /// <summary>
        /// Runs outside mLock and writes the header, then the message, as two separate writes, the
        /// same header-then-payload order the reader parses. Failures are traced and swallowed, so
        /// the caller gets no indication of them.
        /// </summary>
        public void WriteHeaderMessageToChild(byte[] header, byte[] message)
        {
            const string METHOD_NAME = ClassName + ".WriteHeaderMessageToChild";

            if (Pipe != null)
            {
                Tracing.TraceVerbose(METHOD_NAME, string.Format("Writing header and message (length {0}) to 19.1 MessagingHost", message.Length));
                try
                {
                    Pipe.Write(header, 0, header.Length);
                    Pipe.Write(message, 0, message.Length);
                    Tracing.TraceVerbose(METHOD_NAME, "Write complete");
                }
                catch (Exception ex)
                {
                    Tracing.TraceException(ex);
                }
            }
        }

        public void OnMessageRead(byte[] header, byte[] message)
        {
            MessagingHostMessageRead?.Invoke(header, message);
        }

        #region Private utility methods
        static bool PreviousInstanceRunning
        {
            get
            {
                Process[] oldMessagingHostProcs = Process.GetProcessesByName(MESSAGING_HOST_19_1_EXE_NAME);
                if (oldMessagingHostProcs != null && oldMessagingHostProcs.Length > 0)
                {
                    return true;
                }

                return false;
            }
        }

        private void CleanupFailedStart()
        {
            try
            {
                // This test is true only for a started process that is still running; a null field
                // or an exited process skips Kill.
                if (mMessagingHost19_1?.HasExited == false)
                {
                    mMessagingHost19_1.Kill();
                }
                mChildReader?.Stop();
            }
            catch (Exception ex)
            {
                Tracing.TraceException(ex);
            }

            // The fields are cleared even when Kill or the reader's Stop threw, so the next Start
            // sees no tracked child or reader.
            mChildReader = null;
            mMessagingHost19_1 = null;
        }

        public string ParentServerPipeName
        {
            // Example: parent pid 1234 gives Parent_1234.
            get { return string.Format("{0}{1}", PARENT_NAME_BASE, mParentProcessId); }
        }

        string CommandLine
        {
            get
            {
                // Produces four space-separated tokens: the moniker, then browserType, server (the
                // pipe name) and childStoppedEvent (the base name without a pid suffix), each
                // followed by its value.
                return $"{COMMAND_LINE_MONIKER} {COMMAND_LINE_BROWSER_TYPE_TOKEN}{mBrowserType} {COMMAND_LINE_PIPE_NAME_TOKEN}{ParentServerPipeName} {COMMAND_LINE_CHILD_HOST_STOPPED_EVENT_TOKEN}{MESSAGING_HOST_19_1_STOP_EVENT}";
            }
        }
        
        string MessagingHost19_1Location
        {
            /*
             * If the Studio/Runtime environment variables point to an existing 19.1 installation,
             * returns the MessagingHost that is side-by-side with this installation.
             * 
             * The method will return null if this cannot be found.
             */
            get
            {
                // Directory.Exists returns false for a null path, so an unset environment variable
                // simply counts as not installed.
                bool isStudioOr19RuntimeInstalled =
                    Directory.Exists(System.Environment.GetEnvironmentVariable(STUDIO_ENV_VAR_19_1)) ||
                    Directory.Exists(System.Environment.GetEnvironmentVariable(RUNTIME_ENV_VAR_19_1));

                if (isStudioOr19RuntimeInstalled)
                {
                    string thisDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // Looks for the executable in the MessagingHost_19.1 folder beside the
                    // assembly that contains this class.
                    string messagingHost19_1 = Path.Combine(thisDirectory, MESSAGING_HOST_19_1_DIR_NAME, MESSAGING_HOST_19_1_EXE_NAME);
                    if (File.Exists(messagingHost19_1))
                    {
                        return messagingHost19_1;
                    }
                }

                return null;
            }
        }

        #endregion
    }
}
