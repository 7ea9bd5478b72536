/*
 * Carries one reassembled CONTEXTMSG together with its compression flag and the unique id that was
 * passed to ContextMessageHandler.StoreData.
 */
namespace RaltaRix.Connectors.Citrix.WFAPI
{
    public class ContextMessageArgs
    {
        public VDAPI.CONTEXTMSG Message { get; private set; }
        public bool Compressed { get; private set; }
        public string UniqueId { get; private set; }
        public ContextMessageArgs(VDAPI.CONTEXTMSG msg, bool compressed, string uniqueId)
        {
            Message = msg;
            Compressed = compressed;
            UniqueId = uniqueId;
        }
    }
}
