/*
 * Shared numbering for the custom window messages that pass between trigger and client contexts,
 * plus the default send timeout. Every member is a compile-time constant, so callers compare
 * received message numbers against these values directly.
 */
namespace Torrovio.RaltaRix.Citrix
{
    /// <summary>
    /// Encapsulates constants used in the exchange of data between the RaltaRix and the Citrix
    /// file formats crafted by RaltaRix automations.
    /// </summary>
    public class ContextProtocol
    {
        /// <summary>
        /// Instance initialization.
        /// </summary>
        public ContextProtocol()
        {
        }

        /// <summary>
        /// Property-name keys such as the unique id and the key. Because they are private const,
        /// only members of this class can see them.
        /// </summary>
        private const string UNIQUE_ID_PROPERTY = "UniqueId";
        private const string KEY_PROPERTY = "Key";
        private const string COMP_REF_ID_PROPERTY = "CompRefUniqueID";

        /// <summary>
        /// Each message number is BASE plus a small offset. For example, WM_OS_CONTEXT_REQUEST is
        /// 32768 + 4 = 32772 and WM_OS_CONTEXT_INITIALIZE_COMPLETE is 32768 + 9 = 32777. Being
        /// const, these values are copied into every calling assembly at compile time, so changing
        /// BASE or an offset takes effect only in assemblies rebuilt afterwards. Both ends of a
        /// conversation must be built with the same numbers.
        /// </summary>
        public const int BASE = 32768;
        // Message numbers in the Windows Message range 32768..49151  are safe for custom use, but
        // must not be used for system messages

        /// <summary>
        /// Sent, for development only, to shutdown all instances of a trigger context.
        /// </summary>
        public const int WM_OS_QUIT_NOTIFICATION = BASE;

        /// <summary>
        /// Sent from a trigger context to a client context to connect the client for developer
        /// notifications.
        /// </summary>
        public const int WM_OS_CONTEXT_CONNECT_REQUEST = BASE + 2;

        /// <summary>
        /// Sent from a client context to a trigger context accepting the connection request.
        /// </summary>
        public const int WM_OS_CONTEXT_CONNECT_RESPONSE = BASE + 3;

        /// <summary>
        /// Sent from a client context to a trigger context requesting data.
        /// </summary>
        public const int WM_OS_CONTEXT_REQUEST = BASE + 4;

        /// <summary>
        /// Sent as a response from a trigger context to a client context return requested data.
        /// </summary>
        public const int WM_OS_CONTEXT_RESPONSE = BASE + 5;

        /// <summary>
        /// Sent from a client context to a trigger context requesting that a method be invoked.
        /// </summary>
        public const int WM_OS_CONTEXT_INVOKE_METHOD_REQUEST = BASE + 6;

        /// <summary>
        /// Sent as a response from a trigger context to a client context notifying whether a method
        /// succeeded or not.
        /// </summary>
        public const int WM_OS_CONTEXT_INVOKE_METHOD_RESPONSE = BASE + 7;

        /// <summary>
        /// Sent from a client context to a trigger context requesting whether to notify the cloned
        /// clients of their context being unregistered.
        /// </summary>
        public const int WM_OS_CONTEXT_UNREGISTER_CLONE_REQUEST = BASE + 8;

        /// <summary>
        /// Sent from a trigger context to its client contexts notifying that the initialization phase
        /// has completed.
        /// </summary>
        public const int WM_OS_CONTEXT_INITIALIZE_COMPLETE = BASE + 9;

        /// <summary>
        /// The default time to wait when sending a message until timing out if a response is not received.
        /// </summary>
        public const int SEND_WAIT_TIMEOUT = 35000; // 35 seconds
    }
}
