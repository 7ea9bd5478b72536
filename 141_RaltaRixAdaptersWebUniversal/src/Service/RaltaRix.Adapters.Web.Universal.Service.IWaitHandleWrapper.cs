namespace RaltaRix.Adapters.Web.Universal.Service
{

    /// <summary>
    /// Interface to abstract typed and non-typed waithandles
    /// </summary>
    public interface IWaitHandleWrapper
    {

        /// <summary>
        /// Waits for the timeout to be triggered
        /// </summary>
        /// <param name="timeout">timeout in milliseconds</param>
        /// <returns>True if not triggered or not waiting</returns>
        bool WaitOne(int timeout);
    }
}
