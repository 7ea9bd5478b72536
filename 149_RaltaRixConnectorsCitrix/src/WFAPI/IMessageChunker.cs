/*
 * Contract for monitors that send data in chunks over the virtual channel, tagging each send with
 * internal and OPSP message types and exposing the context's name, unique id and a chunk-received
 * sync event.
 */
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;

namespace RaltaRix.Connectors.Citrix.WFAPI;

/// <summary>
/// Interface that requires support for chunking
/// messages.  This interface is used by ServerCitrixListener/ClientCitrixListener
/// class and implented by its fellow monitors
/// </summary>
public interface IMessageChunker
{
    void SendChunkedMessage(byte[] data, VDAPI.INTERNALMSGTYPE internalMsgType, VDAPI.OPSPMSGTYPE opspMsgType, CitrixMessageData citrixMessageData);
    string ContextName { get; }                      // the name of this context  
    ISyncEvent MessageChunkReceived { get; set; }  // waits for communiction from the vc driver
    string ContextUniqueId { get; }                  // string identifier for this context
}
