namespace RaltaRix.Adapters.Web.Universal.Common
{

    /// <summary>
    /// Known ipc messages.  Used for knowing what parsing to do on the wndow proc
    /// </summary>
    public enum RpcMessageId
    {
        /// <summary>
        /// Not a valid message id
        /// </summary>
        InvalidMessage = 0x0,
        /// <summary>
        /// New Connection Data
        /// </summary>
        NewConnectionData = 0x01,
        /// <summary>
        /// New Endpoint Notification
        /// </summary>
        NewEndpointNotification = 0x02,
        /// <summary>
        /// All stored Connections and Endpoints (after initial connection)
        /// </summary>
        CatchupConnectionAndEndpoints=0x03
    }
}
