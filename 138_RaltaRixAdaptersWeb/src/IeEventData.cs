using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// The data of an event the IE translator reports, read from shared memory: the document's pointer and id,
    /// and when the event occurred (100 ns ticks since 1970-01-01 UTC).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class IeEventData
    {
        public long Document;
        public uint DocumentId;
        public ulong TimeStamp;
    }
}
