namespace Torrovio.Ipc
{
	using System;

	/// <summary>
	/// Structure for storing remoting method request and response
	/// </summary>
	struct RemotingMessage
	{
		/// <remarks>Message ID</remarks>
		public UInt64 MessageId;
		/// <remarks>Any data the sender wishes to send</remarks>
		public UInt64 Data;
		/// <remarks>Flag indicating if the message is synchronous or asynchronous</remarks>
		public UInt64 IsSynchronous;	// 0 = asynchronous, <> 0 = synchronous
	}
}
