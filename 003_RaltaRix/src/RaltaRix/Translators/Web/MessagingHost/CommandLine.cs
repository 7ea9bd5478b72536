/*
 * Parses the process arguments into start type, browser type, pipe server name, child stop event
 * name and a resolver debug flag, which PipeReader and PipeWriter read through MessagingHost to
 * decide whether a pipe is used. Options other than the resolver flag are read only when the first
 * argument is exactly the standalone child token; otherwise StartType stays Invalid and the other
 * properties keep their defaults. ToString gives a one-line summary for tracing.
 */
using System;
using System.Linq;
using System.Text;

using RaltaRix.Adapters.Web.Universal.Service;

namespace RaltaRix.Translators.Web.MessagingHost
{
    public class CommandLine
    {
        #region Constants

        /// <summary>
        /// Matched case-insensitively against whole arguments at any position.
        /// </summary>
        private const string COMMAND_LINE_RESOLVER_TOKEN = "/resolver";
        /// <summary>
        /// Must be the first argument and match exactly, case included.
        /// </summary>
        private const string COMMAND_LINE_STANDALONE_CHILD_TOKEN = "TorrovioMessagingHostChild";
        private const string COMMAND_LINE_BROWSER_TYPE_TOKEN = "browserType:";
        private const string COMMAND_LINE_PIPE_NAME_TOKEN = "server:";
        private const string COMMAND_LINE_CHILD_HOST_STOP_EVENT_TOKEN = "childStoppedEvent:";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args">The command line args.</param>
        public CommandLine(string[] args)
        {
            // Set first so that empty args, or a first argument other than the child token, leave
            // the instance Invalid.
            this.StartType = StartType.Invalid;
            if (args.Length != 0)
            {
                // Checked before the start type, so the debug flag is set even when the instance
                // stays Invalid.
                if (args.Contains(COMMAND_LINE_RESOLVER_TOKEN, StringComparer.OrdinalIgnoreCase))
                {
                    this.StopForResolverDebugAttach = true;
                }
                string firstArg = args[0];
                if (firstArg == COMMAND_LINE_STANDALONE_CHILD_TOKEN)
                {
                    // started up with new child process type so let's see what else is on command line
                    this.StartType = StartType.StartedByStandalone;
                    // Every argument is scanned, including the child token itself, which matches
                    // none of the prefixes; a later repeat of an option overwrites an earlier one.
                    foreach (string arg in args)
                    {
                        if (arg.StartsWith(CommandLine.COMMAND_LINE_BROWSER_TYPE_TOKEN))
                        {
                            // Element 1 of the colon split is the name; Enum.Parse here is
                            // case-sensitive and throws for a name that is not a BrowserType
                            // member, and that exception leaves the constructor.
                            string[] tokens = arg.Split(':');
                            this.BrowserType = (BrowserType)Enum.Parse(typeof(BrowserType), tokens[1]);
                        }
                        else if (arg.StartsWith(CommandLine.COMMAND_LINE_PIPE_NAME_TOKEN))
                        {
                            // Only the text between the first and second colon is kept: server:abc
                            // gives abc, and server:a:b gives a.
                            string[] tokens = arg.Split(':');
                            this.ServerName = tokens[1];
                        }
                        else if (arg.StartsWith(CommandLine.COMMAND_LINE_CHILD_HOST_STOP_EVENT_TOKEN))
                        {
                            string[] tokens = arg.Split(':');
                            this.ChildStopEventName = tokens[1];
                        }
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of the browser based on the "browserType" command line option.
        /// </summary>
        /// <value>The type of the browser.</value>
        public BrowserType BrowserType
        {
            get;
            set;
        }

        public StartType StartType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the child stop event. A new child will stop if this event is signaled.
        /// This option is used to cause the current child to be shutdown and a new child started in its
        /// place. This would be necessary when the browser does some sort of redirect after page load that 
        /// severs the bond between the child and the browser instance. 
        /// </summary>
        /// <value>The name of the child stop event.</value>
        public string ChildStopEventName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the named pipe server to use for comms.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [stop for resolver debug attach] is activated.
        /// </summary>
        /// <value>
        /// <c>true</c> if [stop for resolver debug attach]; otherwise, <c>false</c>.
        /// </value>
        public bool StopForResolverDebugAttach
        {
            get;
            set;
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Builds text such as "Startup type=StartedByStandalone, Server name=abc, Browser type=X,
        /// StopForResolverDebugAttach"; server and browser are added only for the standalone start
        /// type, and the child stop event name is never included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stb = new StringBuilder();
            stb.Append(string.Format("Startup type={0}", this.StartType));
            switch (this.StartType)
            {
                case StartType.StartedByStandalone:
                    {
                        stb.Append(", Server name=" + ServerName);
                        stb.Append(string.Format(", Browser type={0}", this.BrowserType));
                    }
                    break;
            }

            if (this.StopForResolverDebugAttach)
            {
                stb.Append((", StopForResolverDebugAttach"));
            }
            return stb.ToString();
        }

        #endregion
    }
}
