/*
 * Holds the category name used to tag IPC log entries.
 */
namespace Torrovio.Remoting
{
    public static class IPCLogCategory
    {
        public static readonly string IPC = "IPC";
    }
}
