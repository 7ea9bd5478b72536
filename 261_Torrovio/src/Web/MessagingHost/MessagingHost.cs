using System.Diagnostics;
using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Web.MessagingHost.Runtime19_1;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// The browser extension's native messaging host: one a process, started by the browser
    /// (Program.Main). It holds what the browser and the extension told it about itself.
    /// </summary>
    public partial class MessagingHost
    {
        private const string ClassName = nameof(MessagingHost);

        private static readonly object sLock = new object();
        private static MessagingHost sInstance;

        private MessagingHost()
        {
            MessagingHostId = Process.GetCurrentProcess().Id.ToString();
        }

        /// <summary>
        /// The one messaging host of this process.
        /// </summary>
        public static MessagingHost Instance
        {
            get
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
        }

        /// <summary>
        /// The browser that started this messaging host.
        /// </summary>
        public BrowserType BrowserType { get; private set; }

        /// <summary>
        /// The name that tells this messaging host's synchronization (and its traces) apart from the others'.
        /// </summary>
        public string InfixName { get; set; }

        /// <summary>
        /// The process Id of the Electron application that started this messaging host; 0 for a browser.
        /// </summary>
        public int ElectronProcessId { get; set; }

        /// <summary>
        /// Identifies this messaging host to the extension (sent with the feature flags): its process Id.
        /// </summary>
        public string MessagingHostId { get; }

        /// <summary>
        /// The 19.1 messaging host started as a child of this one, or null when none was started.
        /// </summary>
        public MessagingHost19_1 MessagingHost19_1 { get; private set; }

        /// <summary>
        /// Whether the 19.1 messaging host started as a child of this one is running.
        /// </summary>
        public bool Is19_1Running
        {
            get { return MessagingHost19_1 != null && MessagingHost19_1.IsRunning; }
        }
    }
}
