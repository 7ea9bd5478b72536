/*
 * Wraps the base RPC client so callers exchange objects instead of bytes: the request is
 * serialized to UTF-8 JSON, and the reply is parsed back into a type the caller chooses.
 */
using System;
using System.Text;

using Newtonsoft.Json;

using Torrovio.Interop;

namespace Torrovio.IPC.Services
{
	public class JsonRpcClient : RpcClient
	{
		private readonly int mMaxAnswerLength;

		public JsonRpcClient(string endpointName) : base(endpointName)
		{
			mMaxAnswerLength = 16384;
		}

		public JsonRpcClient(string endpointName, int answerTimeout) : base(endpointName, answerTimeout)
		{
			mMaxAnswerLength = 16384;
		}

		public uint SendObject(uint method, object requestObject, out object answerObject, Type answerObjectType)
		{
			byte[] request = null;
			byte[] reply = new byte[mMaxAnswerLength];
			uint rpcResultCode;

			if (requestObject != null)
			{
				string jsonRequest = JsonConvert.SerializeObject(requestObject);
				request = Encoding.UTF8.GetBytes(jsonRequest);
			}

			rpcResultCode = Send(method, request, reply);

			if (reply != null)
			{
				// The reply buffer is a fixed 16384 bytes, so its unused tail stays zero; trimming
				// those nulls leaves only the JSON text for parsing.
				string replyString = Encoding.UTF8.GetString(reply).TrimEnd('\0');
				answerObject = JsonConvert.DeserializeObject(replyString, answerObjectType);
			}
			else
			{
				answerObject = null;
			}

			return rpcResultCode;
		}
	}
}
