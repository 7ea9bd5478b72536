/*
 * Numbers every kind of message exchanged between the browser side and the host process. Each
 * member has an explicit value, so adding or reordering members never renumbers the existing ones.
 */
using System;

namespace Torrovio.Web.MessagingHost.Messaging
{
    public enum MessageType
    {
        /// <summary>
        /// Because InvokeMethod is 0, it is also the MessageType of any message whose constructor
        /// never assigns one, such as EventRaiseMessage, InvokeMethodMessage and TraceMessage.
        /// </summary>
        InvokeMethod = 0,           // Server initiated open method call
		InvokeMethodReply = 1,      // Browser returning result of OpenMethod call

		ThrowEvent = 2,             // Browser throwing event to registered Raltarix control

		ControlCreated = 3,         // Browser signaling that an Raltarix control has been created
		ControlDestroyed = 4,       // Browser signaling that an Raltarix control has been destroyed

		Trace = 5,                  // Browser is sending a trace message
		DocumentUri = 6,            // Browser is requesting a Uri for a new document object model (iFrame)
		RegisterDocument = 7,       // Browser is registering an iframe document object model for native communication
		GetScriptUrl = 8,           // Browser is requesting access to a Javascript file
		JavaScriptBrokerLoadComplete = 9,   // Javascript Broker has initialized and is ready to receive native messages
        FrameControlCreated = 10,   // Browser reporting a frame control being created @iframe scope
        FrameControlDestroyed = 11, // Browser reporting a frame control being destroyed @iframe scope
        FrameThrowEvent = 12,       // Browser throwing an event from the iframe scope to the target ipc uri in the top scope
        FeatureFlags = 13,          // Browser requesting demand-initialization of certain features		
        ResendQueuedMessages = 14,
        DocumentUriAck = 15,        //Just to confirm we are getting the ack. 
        
        TopLevelReadyRequest = 16,  // Used to ensure that the op namespace exists before sending javascript. Known potential problem scenario for desserializing into a newly created window or tab.
        TopLevelReadyReply   = 17,
        ViewControlCreated = 18,
        ExternalVirtualControlCreated = 19,// Browser signaling that an RaltaRix ExternalVirtual control has been created
        ExternalVirtualControlDestroyed = 20,// Browser signaling that an RaltaRix ExternalVirtual control has been destroyed
        AlternateMessage = 21,

        /// <summary>
        /// These three kinds are stamped by XrayDeserializationMessage, XraySerializationMessage
        /// and XrayGhostListMessage. MessagingHost19_1Translation drops messages of these kinds,
        /// and of Trace (5), instead of forwarding them to the 19.1 host.
        /// </summary>
        XrayDeserialization = 22,
        XraySerialization = 23,
        XrayGhostList = 24,
        /// <summary>
        /// ResponsiveCheck (25) is the highest value, so a new kind would take 26 and the existing
        /// numbers stay fixed.
        /// </summary>
        ResponsiveCheck = 25 // Browser requesting confirmation that the process is responsive
    }
}
