/*
 * Describes any value as an ObjectInfo for sending over the remoting link, and the first matching
 * rule wins. Proxies become references to their remote object, while value-marshalled types and
 * simple enumerables are JSON-serialized. Enums are sent as long, byte arrays as base64 and simple
 * types as they are. Simple structs become a map of public properties and fields. Anything else is
 * registered in the server object dictionary and sent as a reference id, or serialized when no
 * dictionary is registered.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Server;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Shared.Remoting.Services
{
	public class ObjectInfoFactory : IObjectInfoFactory
	{
		private readonly ITypeHelperService mTypeHelperService;
		private readonly IConversionHelper mConversionService;
		private readonly ISerializerService mSerializerService;
		private readonly IDIProvider mDiProvider;

		public ObjectInfoFactory(ITypeHelperService typeHelperService, IConversionHelper conversionService, ISerializerService serializerService, IDIProvider diProvider)
		{
			mTypeHelperService = typeHelperService;
			mConversionService = conversionService;
			mSerializerService = serializerService;
			mDiProvider = diProvider;
		}

		public ObjectInfo? CreateObjectInfo(object? value)
		{
			return CreateObjectInfo(value, value?.GetType());
		}

		public ObjectInfo? CreateObjectInfo(object? value, Type? instanceType)
		{
			var objectInfo = new ObjectInfo();
			if (value == null)
			{
				// A null still records its declared type when one is given, so the receiver knows
				// what kind of null it is.
				objectInfo.TypeName = instanceType?.AssemblyQualifiedName;
				objectInfo.IsNull = true;
				return objectInfo;
			}

			// The runtime type replaces the declared one, so a value declared as object is
			// described by what it actually is.
			instanceType = value.GetType();
			objectInfo.TypeName = instanceType.AssemblyQualifiedName;

			if (value is IProxyObject proxyObject)
			{
				// An existing proxy is sent back as a reference to the object it already stands
				// for, not copied.
				objectInfo.Id = proxyObject.RemoteId;
				objectInfo.Server = proxyObject.Server;
				objectInfo.IsReference = true;
			}
			else if (mTypeHelperService.ShouldMarshalAsValue(instanceType))
			{
				// Tested before the enum, byte[] and simple cases, so a type the type helper marks
				// for value marshalling is JSON-serialized even if a later rule would also match.
				objectInfo.ValueIsJsonSerialized = true;
				objectInfo.Value = mSerializerService.Serialize(value);
			}
			else if (value is Enum)
			{
				// Client enums must be treated as longs. Client doesn't know about our enums which may have been
				// defined on the server only. Enums are also sent to the server as longs for this reason.
				objectInfo.Value = mConversionService.ConvertTo(value, typeof(long));
			}
			else if (value is byte[] bytes)
			{
				// This base64 text matches ConversionHelper.ConvertTo, which decodes a string back
				// into byte[].
				objectInfo.Value = Convert.ToBase64String(bytes);
			}
			else if (mTypeHelperService.IsSimple(instanceType))
			{
				objectInfo.Value = value;
			}
			else if (mTypeHelperService.IsSimpleIEnumerable(value.GetType()))
			{
				objectInfo.IsEnumerable = true;
				objectInfo.ValueIsJsonSerialized = true;
				objectInfo.Value = mSerializerService.Serialize(value);
			}
			else if (mTypeHelperService.IsSimpleStruct(instanceType))
			{
				// Properties and fields share one name-keyed dictionary, which
				// ObjectInfoHelper.ApplyStructChanges writes back the same way.
				foreach (PropertyInfo prop in instanceType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					objectInfo.StructValues.Add(prop.Name, prop.GetValue(value, null));
				}

				foreach (FieldInfo field in instanceType.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					objectInfo.StructValues.Add(field.Name, field.GetValue(value));
				}
			}
			else
			{
				// The dictionary is optional and resolved with TryGetInstance, so a process
				// without one falls back to JSON.
				IServerObjectDictionary? serverObjectDictionary = mDiProvider.TryGetInstance<IServerObjectDictionary>();
				if (serverObjectDictionary == null)
				{
					objectInfo.ValueIsJsonSerialized = true;
					objectInfo.Value = mSerializerService.Serialize(value);
				}
				else
				{
					// Reusing the id of an already registered object keeps one instance under one
					// id; a new object gets a fresh GUID.
					if (!serverObjectDictionary.TryGetId(value, out string? id))
					{
						id = Guid.NewGuid().ToString();
						serverObjectDictionary.Add(id, value, false);
					}

					objectInfo.Id = id;
					objectInfo.IsReference = true;
				}
			}

			return objectInfo;
		}

		public IEnumerable<ObjectInfo?> CreateObjectInfoList(IEnumerable<object?> values)
		{
			var objectInfos = new List<ObjectInfo>();

			// Not null, but empty.
			if (values == null)
			{
				return objectInfos;
			}

			foreach (object? value in values)
			{
				// Each element is described by its own runtime type, so a null element becomes an
				// IsNull entry with no type name.
				objectInfos.Add(CreateObjectInfo(value));
			}

			return objectInfos;
		}
	}
}
