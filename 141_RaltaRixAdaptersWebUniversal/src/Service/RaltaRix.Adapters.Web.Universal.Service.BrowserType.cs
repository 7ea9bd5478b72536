namespace RaltaRix.Adapters.Web.Universal.Service
{
    /// <summary>
    /// Encapsulates the known types of Browsers the Universal Web Adapter supports
    /// </summary>
    public enum BrowserType
    {
        /// <summary>
        /// The default type.  Browser type is Chrome
        /// </summary>
        Chrome, //default
        /// <summary>
        /// Browser type is Electron
        /// </summary>
        Electron,
        /// <summary>
        /// Browser type is Edge
        /// </summary>
        Edge
    }
}
