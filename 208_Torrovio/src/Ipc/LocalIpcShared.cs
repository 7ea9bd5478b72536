/*
 * Defines the message ids and result codes that both ends of the remoting protocol share, along
 * with RemotingAnswer, the reply struct a server fills in and a client unmarshals. The ids are
 * grouped in ranges: small values get and set settings, 0x20 and the 0x100 range handle
 * translators and modules, 0x150 to 0x300 cover process lifecycle, and the 0x400 range carries
 * targeted custom messages.
 */
namespace Torrovio.Ipc
{
    public class RemotingMessaging
    {
        // Sets the current source, compound value.  Function data is string
        // pointer
        // Returns pointer to the unicode result path or NULL
        public const int REMOTING_SET_SOURCE = 0x1;

        // Sets to current level, compound value.  Function data is string
        // pointer.
        // Returns the sent value, or 0 if there is an error
        public const int REMOTING_SET_LEVEL = 0x2;

        // Sets to current output masks, compound value.  Function data is
        // unsigned value.
        public const int REMOTING_SET_OUTPUT = 0x3;

        // Gets to current source, compound value.  No function data.
        // Returns pointer to the unicode result path
        public const int REMOTING_GET_SOURCE = 0x4;

        // Gets to current level, compound value.  No function data.
        // Returns the current level
        public const int REMOTING_GET_LEVEL = 0x5;

        // Gets the current output masks, compound value.
        // Returns the current output masks
        public const int REMOTING_GET_OUTPUT = 0x6;

        // Gets the current system stack trace, even if the stack trace is
        // disabled systemwide.  Function data is the pid of the other
        // process or zero if the other process is not a scout_central
        // process.  Returns a unicode string of the stack trace, this must
        // be released by calling ScoutInstallMemFree
        public const int REMOTING_GET_STACK_TRACE = 0x7;

        // Notifies the service that translators may need to be loaded
        // FunctionData is the path to the file to load, true Returns the number 
        // of translators loaded.
        public const int REMOTING_LOAD_TRANSLATORS = 0x20;

        // Notifies that a module was loaded. FunctionData is the path to the
        // module that was loaded.  Returns true if the module was processed,
        // false otherwise.  It is the caller's responsibility to call
        // GlobalFree on the passed path
        public const int REMOTING_MODULE_LOAD = 0x100;

        // Notifies that a module was unloaded. FunctionData is the path to the
        // module that was unloaded.  Returns true if the module was checked, 
        // false otherwise.  It is the caller's responsibility to call
        // GlobalFree on the passed path
        public const int REMOTING_MODULE_UNLOAD = 0x101;

        // Notifies that a module was loaded and/or unloaded. FunctionData is the path to the
        // module that was loaded, the path of the module that was unloaded. 
        // Returns true if the module was checked, false otherwise.  It is the caller's responsibility to call
        // GlobalFree on the passed path
        public const int REMOTING_MODULE_GROUP_LOAD = 0x102;
        /// <summary>
        /// This is the group counterpart of module unloading and stays in the 0x10x module range.
        /// </summary>
        public const int REMOTING_MODULE_GROUP_UNLOAD = 0x103;

        // Notifies that the last process in the redirected session has
        // completed initialization, FunctionData is xitem dialog window value
        // for HelpProcess to use.  Returns the return of the help search,
        // or false on error
        public const int REMOTING_INITIALIZE_COMPLETE = 0x150;

        // Notifies service that a new process has been launched.  Message
        // data is the process id of the new process.  The service should
        // start watching the process and marshalling all the messages.
        // Returns true if the service is successfully started watching.
        // This should only be called by sentinel_exe.  The Set* functions will 
        // actually load the sentinel_exe translator which calls it, but the
        // mechanism is different that the path name is not the parent
        // process name
        public const int REMOTING_WATCH_PROCESS = 0x200;

        // Notifies service that a new process has been launched.  Message
        // data is the process id of the new process.
        // Returns true if the service is successfully reverted.
        // This should only be called by scout_central translators.
        // The Set* functions will actually load the scout_central
        // translator which calls it, but the mechanism is
        // different that the path name is not the parent process name
        public const int REMOTING_PROCESS_CREATED = 0x300;

        // Handles a message targetted for a specialized consumer.  The data
        // pointer is cast to a specialized data structure where data[0] is
        // the target version plus a bitmake of major.minor, data[1] is the
        // target id (MSG_TARGET_IE = 0, etc.) and the rest of the data is
        // variable.
        public const int REMOTING_CUSTOM_MESSAGE = 0x400;
        /// <summary>
        /// Ids after REMOTING_CUSTOM_MESSAGE stay in the 0x400 range of targeted messages.
        /// </summary>
        public const int REMOTING_IE_TRANSLATOR_EVENT = 0x401;
        public const int REMOTING_CONSOLE_TRANSLATOR_EVENT = 0x402;
        public const int REMOTING_WINDOWS_IPC = 0x403;
        public const int REMOTING_WININET_EVENT = 0x404;

        /// <summary>
        /// These two values belong in RemotingAnswer.RemotingResult, not in a message id. They
        /// reuse the numbers 1 and 2, which also serve as message ids, so they must never be
        /// compared against MessageId.
        /// </summary>
        public const int REMOTING_MESSAGE_PROCESSED = 0x1;
        /// <summary>
        /// The server sets this value when HandleMessage returns false, and the client then throws
        /// an error naming the id.
        /// </summary>
        public const int REMOTING_MESSAGE_UNKNOWN = 0x2;
    }

    /// <summary>
    /// All fields are ulong and sequentially laid out, so both processes compute the same
    /// marshalled size. Reordering, adding or retyping a field changes that layout on both ends at
    /// once.
    /// </summary>
    public struct RemotingAnswer
    {
        /// <summary>
        /// A default struct has RemotingResult 0, which the client treats as an unknown result. The
        /// server calls this method first to start from processed, no exception and a result of 0.
        /// </summary>
        public void Initialize()
        {
            
            this.RemotingResult = RemotingMessaging.REMOTING_MESSAGE_PROCESSED;
            this.IsException = 0;
            this.FunctionResult = 0;
        }

        /// <summary>
        /// This must be REMOTING_MESSAGE_PROCESSED or REMOTING_MESSAGE_UNKNOWN; any other value
        /// makes the client throw.
        /// </summary>
        public ulong RemotingResult;
        /// <summary>
        /// A nonzero value means FunctionResult carries the page holding the exception text.
        /// </summary>
        public ulong IsException;
        /// <summary>
        /// Holds the handler's return value for synchronous calls.
        /// </summary>
        public ulong FunctionResult;
    }
}
