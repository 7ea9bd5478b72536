/*
 * Reverses ObjectInfoFactory on the receiving side and interprets call results.
 * ConvertToActualObject rebuilds a value from an ObjectInfo by resolving its type name. It then
 * fills a fresh struct from the field map, deserializes JSON, or converts the raw value through
 * the conversion helper. Validate unwraps a ReturnInfo, returning the result on success and
 * throwing otherwise. GetRethrowException rebuilds the remote exception locally when its type
 * resolves.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Shared.Remoting.Services
{
	public class ObjectInfoHelper : IObjectInfoHelper
	{
		private readonly IConversionHelper mConversionService;
		private readonly ITypeHelperService mTypeHelperService;
		private readonly ISerializerService mSerializerService;
		private readonly ITypeResolver mTypeResolver;
		private readonly ILogger mLogger;

		public ObjectInfoHelper(IConversionHelper conversionService, ITypeHelperService typeHelperService,
			ISerializerService serializerService, ITypeResolver typeResolver, ILogger logger)
		{
			mConversionService = conversionService;
			mTypeHelperService = typeHelperService;
			mSerializerService = serializerService;
			mTypeResolver = typeResolver;
			mLogger = logger;
		}

		public object? ConvertToActualObject(ObjectInfo objectInfo)
		{
			return ConvertToActualObject(objectInfo, null);
		}

		public object? ConvertToActualObject(ObjectInfo objectInfo, Type? type)
		{
			if (objectInfo is null)
			{
				throw new ArgumentNullException(nameof(objectInfo));
			}

			if (objectInfo.IsReference)
			{
				// A reference only names an object held elsewhere, so there is no local value to
				// rebuild from it.
				throw new ApplicationException("Cannot convert remote object references to concrete values. ");
			}

			if (objectInfo.IsNull)
			{
				return null;
			}

			if (type == null)
			{
				// With no explicit type, the sender's TypeName is resolved with throwError true,
				// so an unknown name throws here.
				type = mTypeResolver.ResolveType(objectInfo.TypeName!, true)!;
			}

			if (objectInfo.IsStruct)
			{
				if (!mTypeHelperService.IsStruct(type))
				{
					throw new ApplicationException("Type: '" + type.FullName + "' expected to be struct type.");
				}

				// Activator.CreateInstance on a struct type yields its default, boxed;
				// ApplyStructChanges then fills it member by member.
				object structInstance = Activator.CreateInstance(type)!;
				ApplyStructChanges(objectInfo, structInstance);
				return structInstance;
			}

			if (type == null)
			{
				mLogger.LogError<ObjectInfoHelper>(RemotingLoggerConstants.Remoting, "Unable to resolve type for ObjectInfo. Returning value unchanged.");
				return objectInfo.Value;
			}

			if (objectInfo.Value is null)
			{
				// A missing value for a typed slot becomes whatever the type helper returns as
				// that type's default.
				return mTypeHelperService.GetDefaultValue(type);
			}

			if (objectInfo.ValueIsJsonSerialized)
			{
				// JSON text is deserialized straight into the resolved type, matching the sender's
				// ValueIsJsonSerialized branches.
				return mSerializerService.Deserialize(objectInfo.Value.ToString()!, type);
			}

			// Other values go through ConversionHelper.ConvertTo. Example: a long 2 with an enum
			// type is parsed from the text "2" into the member whose value is 2.
			return mConversionService.ConvertTo(objectInfo.Value, type);
		}

		public ObjectInfo? Validate(ReturnInfo returnInfo)
		{
			if (returnInfo == null)
			{
				throw new ArgumentNullException(nameof(returnInfo));
			}

#pragma warning disable S2219 // Runtime type checking should be simplified
			// Only Success returns a value; Error, Unknown and any other status throw.
			switch (returnInfo.Status)
			{
				case ResultStatus.Success:
					return returnInfo.ResultObjectInfo;

				case ResultStatus.Error:
					throw GetRethrowException(returnInfo);

				case ResultStatus.Unknown:
					throw new ApplicationException("ReturnInfo result unknown. Message: " + returnInfo.ErrorMessage);

				default:
					throw new ApplicationException("ReturnInfo.ResultStatus set to unexpected value: " + returnInfo.Status.ToString());
			}
#pragma warning restore S2219 // Runtime type checking should be simplified
		}

		/// <summary>
		/// Builds the exception without throwing it, so Validate can throw it at the call site.
		/// </summary>
		public Exception GetRethrowException(ReturnInfo returnInfo)
		{
			mLogger.LogError<ObjectInfoHelper>(RemotingLoggerConstants.Remoting, "Remoting error. Message: '" + returnInfo.ErrorMessage + "', Type: '" + returnInfo.ExceptionType + "', Details: '" + returnInfo.ErrorDetails + "'");
			Exception? e = null;
			if (!string.IsNullOrWhiteSpace(returnInfo.ExceptionType))
			{
				// Resolved with throwError false. An unknown type, a non-exception type, or one
				// without a public (string) constructor falls back to UnexpectedException carrying
				// the message.
				Type? t = mTypeResolver.ResolveType(returnInfo.ExceptionType, false);
				if (t != null && typeof(Exception).IsAssignableFrom(t))
				{
					var c = t.GetConstructor(new[] { typeof(string) });
					if (c != null)
					{
						e = (Exception)c.Invoke(new object[] { returnInfo.ErrorMessage });
					}
				}
			}

			return e ?? new UnexpectedException(returnInfo.ErrorMessage, objectId: null);
		}

		private void ApplyStructChanges(ObjectInfo objectInfo, object structInstance)
		{
			Type structType = structInstance.GetType();

			// A key that matches no writable public property or public field is logged and
			// skipped, so a mismatched struct shape leaves members at their defaults instead of
			// failing.
			foreach (KeyValuePair<string, object?> kvp in objectInfo.StructValues)
			{
				// Look for a matching property
				PropertyInfo? prop = structType.GetProperty(kvp.Key, BindingFlags.Public | BindingFlags.Instance);
				if (prop != null && prop.CanWrite)
				{
					object convertedValue = mConversionService.ConvertTo(kvp.Value, prop.PropertyType);
					// structInstance is a boxed struct, so SetValue changes that box, which is the
					// same object ConvertToActualObject returns.
					prop.SetValue(structInstance, convertedValue, null);
					continue;
				}

				// No matching property. Search for a matching field.
				FieldInfo? field = structType.GetField(kvp.Key, BindingFlags.Public | BindingFlags.Instance);
				if (field != null)
				{
					object convertedValue = mConversionService.ConvertTo(kvp.Value, field.FieldType);
					field.SetValue(structInstance, convertedValue);
					continue;
				}

				mLogger.LogWarning<ObjectInfoHelper>(RemotingLoggerConstants.Remoting, "Could not find property or field named '" + kvp.Key + "' in struct Type: '" + structType.FullName + "'");
			}
		}
	}
}
