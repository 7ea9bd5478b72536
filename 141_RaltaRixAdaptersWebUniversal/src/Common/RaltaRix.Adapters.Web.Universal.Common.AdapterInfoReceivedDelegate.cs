namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Delegate to be called when the browser adapter info is received
    /// </summary>
    /// <param name="adapterInfoPropsJson">Json string containing the updated adapter info properties</param>
    public delegate void AdapterInfoReceivedDelegate(string adapterInfoPropsJson);
}
