using System;
using System.IO.Pipes;
using System.Linq;

namespace RaltaRix.Translators.Web.MessagingHost
{
    /// <summary>
    /// The 19.1 messaging host: started as a child by the browser extension's messaging host, with the
    /// command line <see cref="CommandLine"/> reads, it talks to its parent over the parent's named pipe.
    /// </summary>
    public class MessagingHost
    {
        private const string ClassName = "MessagingHost";

        /// <summary>
        /// Time in ms to wait for the parent's pipe server to accept the connection
        /// </summary>
        private const int PIPE_CONNECT_TIMEOUT_MS = 30000;

        private static readonly object sLock = new object();
        private static MessagingHost sInstance;

        private readonly object mLock = new object();
        private NamedPipeClientStream mPipe;

        private MessagingHost()
        {
            CommandLine = new CommandLine(Environment.GetCommandLineArgs().Skip(1).ToArray());
        }

        /// <summary>
        /// Gets the one messaging host of this process.
        /// </summary>
        public static MessagingHost GetMessagingHostInstance()
        {
            lock (sLock)
            {
                if (sInstance == null)
                {
                    sInstance = new MessagingHost();
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Gets or sets the command line this messaging host was started with (by default the process's own).
        /// </summary>
        public CommandLine CommandLine
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the pipe to the parent messaging host, the pipe server the command line names; it is
        /// connected on first use, and read and written by <see cref="PipeReader"/> and <see cref="PipeWriter"/>.
        /// </summary>
        public NamedPipeClientStream Pipe
        {
            get
            {
                string sFunctionName = ClassName + ".Pipe";

                lock (mLock)
                {
                    if (mPipe == null)
                    {
                        Tracing.TraceInfo(sFunctionName, "Connecting to pipe server {0}", CommandLine.ServerName);
                        var pipe = new NamedPipeClientStream(".", CommandLine.ServerName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        pipe.Connect(PIPE_CONNECT_TIMEOUT_MS);
                        mPipe = pipe;
                    }
                    return mPipe;
                }
            }
        }
    }
}
