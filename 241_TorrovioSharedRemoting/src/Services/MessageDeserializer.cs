/*
 * Turns wire text back into typed messages. The outer RemotingMessage envelope is deserialized
 * first, and its MessageName is looked up in a name-to-type map. Its MessageContent is then
 * deserialized as that type. The map is filled once in the constructor by scanning the assembly
 * that defines ProxyMessage for concrete subclasses and their MessageNameAttribute, the same name
 * MessageSerializer writes into the envelope.
 */
using Torrovio.Shared.Remoting.Messages;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System;

namespace Torrovio.Shared.Remoting.Services
{
	public class MessageDeserializer : IMessageDeserializer
	{
		private readonly ISerializerService mSerializerService;
		/// <summary>
		/// Keyed by MessageNameAttribute.MessageName; written only while the constructor runs, then
		/// only read.
		/// </summary>
		private readonly ConcurrentDictionary<string, Type> mMessageTypeFromName = new ConcurrentDictionary<string, Type>();

		public MessageDeserializer(ISerializerService serializerService)
		{
			mSerializerService = serializerService;
			BuildMessageTypeDictionary();
		}

		public ProxyMessage? Deserialize(string messageData)
		{
			if (string.IsNullOrWhiteSpace(messageData))
			{
				throw new ArgumentNullException(nameof(messageData));
			}

			RemotingMessage remotingMessage = mSerializerService.Deserialize<RemotingMessage>(messageData);
			// A name with no known message class throws rather than returning null.
			if (!mMessageTypeFromName.TryGetValue(remotingMessage.MessageName, out Type messageType))
			{
				throw new ApplicationException("Unable to resolve message type for message: '" + remotingMessage.MessageName + "'");
			}

			return mSerializerService.Deserialize(remotingMessage.MessageContent, messageType) as ProxyMessage;
		}

		protected internal IEnumerable<Type> GetMessageTypes()
		{
			return mMessageTypeFromName.Values;
		}

		// The types of the Torrovio.Shared.Remoting assembly this code was once built as: the library now also holds
		// WPF views, whose types a runtime without WPF (Mono) cannot load.
		private static IEnumerable<Type> GetRemotingTypes(global::System.Reflection.Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (global::System.Reflection.ReflectionTypeLoadException e)
			{
				// ReflectionTypeLoadException.Types holds null for each type that failed to load,
				// and the Where below drops those nulls.
				types = e.Types;
			}
			return types.Where(t => t != null && t.Namespace != null && t.Namespace.StartsWith("Torrovio.Shared.Remoting", StringComparison.Ordinal));
		}

		private void BuildMessageTypeDictionary()
		{
			mMessageTypeFromName.Clear();
			IEnumerable<Type> messageTypes = GetRemotingTypes(typeof(ProxyMessage).Assembly)
				.Where(t => typeof(ProxyMessage).IsAssignableFrom(t) && (t.IsAbstract == false));

			foreach (Type type in messageTypes)
			{
				// Single throws when a concrete message class has no MessageNameAttribute or more
				// than one, which makes the constructor fail; for a duplicate name TryAdd keeps
				// the first type and ignores later ones.
				var attribute = type.GetCustomAttributes().Single(a => a is MessageNameAttribute) as MessageNameAttribute;
				mMessageTypeFromName.TryAdd(attribute.MessageName, type);
			}
		}
	}
}
