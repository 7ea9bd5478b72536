//	Description:
//		Arguments for the Citrix ICA client connector events

namespace RaltaRix.Connectors.Citrix.ICAClient
{
    /// <summary>
    /// Plain holder of an application name and an optional message, both fixed at construction;
    /// Message stays null when the one-argument constructor is used.
    /// </summary>
    public class CitrixEventArgs
    {
        public CitrixEventArgs(string applicationName)
        {
            this.mApplicationName = applicationName;
        }

        public CitrixEventArgs(string applicationName, string message)
            : this(applicationName)
        {
            this.mMessage = message;
        }

        public string ApplicationName
        {
            get { return this.mApplicationName; }
        }

        public string Message
        {
            get { return this.mMessage; }
        }

        private string mApplicationName;
        private string mMessage;
    }
}
