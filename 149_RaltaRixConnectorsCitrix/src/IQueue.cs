using System.Threading;

namespace RaltaRix.Connectors.Citrix
{
    /// <summary>
    ///		This interface defines base methods that must be implemented by each queue
    /// </summary>
    public interface IQueue
    {
        /// <summary>
        ///		Returns pipe name
        /// </summary>
        string Name { get; }

        /// <summary>
        ///		Indicates that a message has arrived in queue
        /// </summary>
        WaitHandle MessageReceivedEvent { get; }

        /// <summary>
        ///		Provides information about messages in buffer
        /// </summary>
        int MessageCount { get; }

        /// <summary>
        ///		Puts message in outgoing queue
        /// </summary>
        /// <param name="message">Message</param>
        void Send(object message);
            
        /// <summary>
        ///		Puts message in outgoing queue
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="timeout">Timeout</param>
        void Send(object message, int timeout);

        /// <summary>
        ///		Take message from incoming queue
        /// </summary>
        /// <returns></returns>
        object Receive();

        /// <summary>
        ///		Take message from incoming queue
        /// </summary>
        /// <param name="timeout">Timeout</param>
        /// <returns></returns>
        object Receive(int timeout);

        /// <summary>
        ///		Close queue
        /// </summary>
        void Close();
    }
}
