/*
 * Carries out property, method and indexer requests against objects held in the server object
 * dictionary, using reflection. Each call looks the object up by ID and resolves the member
 * through IMemberResolver. Properties and methods fall back to an optional
 * IFallbackMemberResolver. Incoming ObjectInfo values are converted to real objects by the server
 * helper, and the result is wrapped in a ReturnInfo. Failures are thrown, not returned, so
 * converting them is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Server
{
	public class Invoker : IInvoker
	{
		private readonly IMemberResolver mMemberResolver;
		private readonly IReturnInfoFactory mReturnInfoFactory;
		private readonly IServerObjectDictionary mServerObjectDictionary;
		private readonly IObjectInfoServerHelper mObjectInfoServerHelper;
		private readonly IObjectInfoFactory mObjectInfoFactory;
		private readonly IFallbackMemberResolver mFallbackMemberResolver;

		public Invoker(IMemberResolver memberResolver, IReturnInfoFactory returnInfoFactory, 
			IServerObjectDictionary serverObjectDictionary, IObjectInfoServerHelper objectInfoServerHelper, IObjectInfoFactory objectInfoFactory, IDIProvider diProvider)
		{
			mMemberResolver = memberResolver;
			mReturnInfoFactory = returnInfoFactory;
			mServerObjectDictionary = serverObjectDictionary;
			mObjectInfoServerHelper = objectInfoServerHelper;
			mObjectInfoFactory = objectInfoFactory;
			// Resolved once at construction. It is null when none is registered, and every
			// fallback use checks for that.
			mFallbackMemberResolver = diProvider.TryGetInstance<IFallbackMemberResolver>();
		}

		public ReturnInfo GetProperty(string objectId, string propertyName)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			if (string.IsNullOrWhiteSpace(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}

			var objectInstance = mServerObjectDictionary.Get(objectId);
			// The primary resolver works on the runtime type of the stored instance, while the
			// fallback receives the instance itself.
			var propertyInfo = mMemberResolver.GetProperty(objectInstance.GetType(), propertyName);
			if (propertyInfo == null && mFallbackMemberResolver != null)
			{
				propertyInfo = mFallbackMemberResolver.GetProperty(objectInstance, propertyName);
			}
			if (propertyInfo == null)
			{
				throw new MissingMemberException(objectInstance.GetType().FullName, propertyName);
			}
			var returnValue = propertyInfo.GetValue(objectInstance);
			return mReturnInfoFactory.CreateReturnInfo(returnValue, propertyInfo.PropertyType,false);
		}

		public ReturnInfo SetProperty(string objectId, string propertyName, ObjectInfo valueObjectInfo)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			if (string.IsNullOrWhiteSpace(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}
			if (valueObjectInfo == null)
			{
				throw new ArgumentNullException(nameof(valueObjectInfo));
			}

			var objectInstance = mServerObjectDictionary.Get(objectId);
			var propertyInfo = mMemberResolver.GetProperty(objectInstance.GetType(), propertyName);
			if (propertyInfo == null && mFallbackMemberResolver != null)
			{
				propertyInfo = mFallbackMemberResolver.GetProperty(objectInstance, propertyName);
			}
			if (propertyInfo == null)
			{
				throw new MissingMemberException(objectInstance.GetType().FullName, propertyName);
			}
			// A property without a setter throws NoSetterException before the incoming value is
			// converted.
			if (!propertyInfo.CanWrite)
			{
				throw new NoSetterException($"No setter for property: '{propertyName}' on Type: {objectInstance.GetType().FullName}.  ObjectId: {objectId}", objectId, propertyName, objectInstance.GetType().FullName);
			}

			var actualValueObject = mObjectInfoServerHelper.GetActualObject(valueObjectInfo);
			propertyInfo.SetValue(objectInstance, actualValueObject);
			return mReturnInfoFactory.CreateSuccessReturnInfo();
		}

		public ReturnInfo InvokeMethod(string objectId, string methodName, IEnumerable<ObjectInfo> paramObjectInfos)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			if (string.IsNullOrWhiteSpace(methodName))
			{
				throw new ArgumentNullException(nameof(methodName));
			}
			if (paramObjectInfos == null)
			{
				throw new ArgumentNullException(nameof(paramObjectInfos));
			}

			var objectInstance = mServerObjectDictionary.Get(objectId);
			// The resolver picks an overload from the incoming ObjectInfo list. The fallback is
			// asked by method name only.
			var methodInfo = mMemberResolver.GetBestMethod(objectInstance.GetType(), methodName, paramObjectInfos, out var methodScore);
			if (methodInfo == null && mFallbackMemberResolver != null)
			{
				methodInfo = mFallbackMemberResolver.GetMethod(objectInstance, methodName);
			}
			if (methodInfo == null)
			{
				throw new MissingMemberException(objectInstance.GetType().FullName, methodName);
			}
			var actualParams = mObjectInfoServerHelper.GetActualObjects(paramObjectInfos);
			// MethodInfo.Invoke writes out and ref results back into actualParams, which is why
			// that array is read again below.
			var returnValue = methodInfo.Invoke(objectInstance, actualParams);
			var returnInfo = mReturnInfoFactory.CreateReturnInfo(returnValue, methodInfo.ReturnType,false);

			var parameters = methodInfo.GetParameters();
			// For Foo(int a, out string b), only index 1 is added, carrying b's value after the
			// call. ref parameters are caught by IsByRef.
			for (var index = 0; index < parameters.Length; index++)
			{
				var param = parameters[index];
				if (param.IsOut || param.ParameterType.IsByRef)
				{
					var outParamObjectInfo = mObjectInfoFactory.CreateObjectInfo(actualParams[index]);
					var outParamInfo = new OutParamInfo(index, param.Name, outParamObjectInfo);
					returnInfo.OutParamInfos.Add(outParamInfo);
				}
			}
			return returnInfo;
		}

		public ReturnInfo GetIndexValue(string objectId, IEnumerable<ObjectInfo> indexerObjectInfos)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			if (indexerObjectInfos == null)
			{
				throw new ArgumentNullException(nameof(indexerObjectInfos));
			}

			var objectInstance = mServerObjectDictionary.Get(objectId);
			var actualIndices = mObjectInfoServerHelper.GetActualObjects(indexerObjectInfos);

			// Arrays bypass the member resolver, and each index is unboxed to int, so an index
			// that is not a boxed int throws InvalidCastException. For an int[,] with indices 1
			// and 2 this reads array[1, 2] and reports the element type int.
			if (objectInstance is Array array)
			{
				var indices = actualIndices.Cast<int>().ToArray();
				var returnValue = array.GetValue(indices); 
				return mReturnInfoFactory.CreateReturnInfo(returnValue, array.GetType().GetElementType(), false);
			}
			else
			{
				// Indexers have no fallback resolver. The indexer is matched from the ObjectInfo
				// list, while the converted values are what GetValue receives.
				var propertyInfo = mMemberResolver.GetIndexerProperty(objectInstance.GetType(), indexerObjectInfos);
				if (propertyInfo == null)
				{
					throw new MissingMemberException($"No indexer property found.  Type: {objectInstance.GetType().FullName}");
				}
				var returnValue = propertyInfo.GetValue(objectInstance, actualIndices);
				return mReturnInfoFactory.CreateReturnInfo(returnValue, propertyInfo.PropertyType,false);
			}
		}

		public ReturnInfo SetIndexValue(string objectId, IEnumerable<ObjectInfo> indexerObjectInfos, ObjectInfo valueObjectInfo)
		{
			if (string.IsNullOrWhiteSpace(objectId))
			{
				throw new ArgumentNullException(nameof(objectId));
			}
			if (indexerObjectInfos == null)
			{
				throw new ArgumentNullException(nameof(indexerObjectInfos));
			}
			if (valueObjectInfo == null)
			{
				throw new ArgumentNullException(nameof(valueObjectInfo));
			}

			var objectInstance = mServerObjectDictionary.Get(objectId);
			// The value is converted before the indices, so a value conversion failure surfaces
			// first.
			var actualValueObject = mObjectInfoServerHelper.GetActualObject(valueObjectInfo);
			var actualIndices = mObjectInfoServerHelper.GetActualObjects(indexerObjectInfos);

			if (objectInstance is Array array)
			{
				// The same int-only index rule as GetIndexValue applies. Array.SetValue throws
				// when the value cannot be stored as the element type.
				var indices = actualIndices.Cast<int>().ToArray();
				array.SetValue(actualValueObject, indices);
				return mReturnInfoFactory.CreateSuccessReturnInfo();
			}
			else
			{
				var propertyInfo = mMemberResolver.GetIndexerProperty(objectInstance.GetType(), indexerObjectInfos);
				if (propertyInfo == null)
				{
					throw new MissingMemberException($"No indexer property found.  Type: {objectInstance.GetType().FullName}");
				}
				propertyInfo.SetValue(objectInstance, actualValueObject, actualIndices);
				return mReturnInfoFactory.CreateSuccessReturnInfo();
			}
		}
	}
}
