/*
 * Wraps a message in a RemotingMessage envelope tagged with its name, so MessageDeserializer can
 * choose the concrete type on receipt.
 */
using Torrovio.Shared.Remoting.Messages;
using System;
using System.Linq;
using System.Reflection;

namespace Torrovio.Shared.Remoting.Services
{
	public class MessageSerializer : IMessageSerializer
	{
		private readonly ISerializerService mSerializerService;

		public MessageSerializer(ISerializerService serializerService)
		{
			mSerializerService = serializerService;
		}

		public string Serialize(ProxyMessage proxyMessage)
		{
			if (proxyMessage == null)
			{
				throw new ArgumentNullException(nameof(proxyMessage));
			}

			// SingleOrDefault still throws InvalidOperationException if the class carries the
			// attribute more than once.
			var attribute = proxyMessage.GetType().GetCustomAttributes().SingleOrDefault(a => a is MessageNameAttribute) as MessageNameAttribute;
			if (attribute == null)
			{
				throw new ApplicationException($"Message class: '{proxyMessage.GetType().FullName}' must have MessageNameAttribute");
			}

			return Serialize(attribute.MessageName, proxyMessage);
		}

		public string Serialize(string messageName, object message)
		{
			if (string.IsNullOrWhiteSpace(messageName))
			{
				throw new ArgumentNullException(nameof(messageName));
			}

			if (message == null)
			{
				throw new ArgumentNullException(nameof(message));
			}

			// The payload is serialized on its own and stored as a string inside the envelope,
			// which is then serialized again.
			var msg = new RemotingMessage { MessageName = messageName, MessageContent = mSerializerService.Serialize(message) };
			return mSerializerService.Serialize(msg);
		}
	}
}
