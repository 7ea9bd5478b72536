namespace RaltaRix.Adapters
{
    using System.Windows.Forms;
    using Torrovio.RaltaRix;

    /// <summary>
    /// This is the windows services provider.  Since we share so much of the code with the desktop, we are using this
    /// to provider access to the service spider for the torrovio server.  So, use this when you need to access a service off
    /// the windows server.
    /// </summary>
    public interface IWindowsAdapterBridge : IBaseAdapterBridge
    {
        #region Properties
        /// <summary>
        /// This is the windows specific data provider interface.  Use this for the autopilot information, since it
        /// contains the methods needed on the server.
        /// </summary>
        IAutopilotInfoProvider AutopilotInfoProvider { get; set; }
        #endregion
    }
}
