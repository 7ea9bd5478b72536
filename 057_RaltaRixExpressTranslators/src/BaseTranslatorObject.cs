/*
 * Wraps one object that lives in a remote application, so scripts can use it through a local
 * object. Scripts can read and set properties, call methods, use indexers and manage event
 * subscriptions on it. Every remote call takes the reader side of a shared lock and checks that
 * the current Target exists and is attached. It sends its arguments as ObjectInfo values, checks
 * the reply with ReturnInfo.Validate, and turns the returned ObjectInfo into either a plain value
 * or a new wrapper made by the subclass through CreateNewObject. SetTarget takes the writer side
 * of the same lock, so retargeting waits for calls in progress and no call sees the target change
 * halfway through. Equality, hashing and disposal are keyed on the remote handle the wrapper
 * holds.
 */
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading;

namespace RaltaRix.ExpressTranslators
{
    /// <summary>
    /// A wrapper with no ObjectInfo stands for the control itself and uses the control's own object
    /// id as its handle. A wrapper with an ObjectInfo stands for a separate remote object and asks
    /// the target to release that handle when disposed.
    /// </summary>
    public abstract class BaseTranslatorObject : DynamicObject, IDisposable
    {
        /// <summary>
        /// Create a new object of the same type as the current translator object.
        /// Needed since this base class cannot create a new runtime type at run time
        /// </summary>
        /// <param name="objectInfo"></param>
        /// <returns></returns>
        protected abstract BaseTranslatorObject CreateNewObject(ObjectInfo objectInfo);

        /// <summary>
        /// Used to synchrnoise access to the target while the original target is undergoing re-initialisation
        /// </summary>
        protected readonly ReaderWriterLock mTargetLock = new ReaderWriterLock();

        /// <summary>
        /// Current target
        /// </summary>
        public IExpressVirtualControl Target
        {
            // The remote call paths read Target only while holding the reader lock, and SetTarget
            // writes it only under the writer lock.
            get;
            private set;
        }

        /// <summary>
        /// Object reference on the remote side
        /// </summary>
        protected readonly ObjectInfo mObjectInfo;
        /// <summary>
        /// Dispose and the finalizer each set this before calling Dispose(bool), so whichever runs
        /// first is the only one that releases the remote object.
        /// </summary>
        protected bool mIsDisposed = false;

        /// <summary>
        /// Primary constructor with target only
        /// </summary>
        /// <param name="target"></param>
        protected BaseTranslatorObject(IExpressVirtualControl target)
        {
            // The target may be null here; VerifyTarget rejects every remote call until SetTarget
            // supplies a target.
            Target = target;
        }

        /// <summary>
        /// Secomdary constructor with both target and object info.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="objectInfo"></param>
        protected BaseTranslatorObject(IExpressVirtualControl target, ObjectInfo objectInfo)
            : this(target)
        {
            // The field is readonly, so the ObjectInfo never changes after construction; SetTarget
            // can move the wrapper to another control, but the handle stays the same.
            mObjectInfo = objectInfo;
        }

        /// <summary>
        /// Get the remote handle
        /// </summary>
        protected ulong RemoteHandle
        {
            get
            {
                ulong remoteHandle;
                // With no ObjectInfo, the handle is the control's own object id, read under the
                // reader lock so a concurrent SetTarget cannot swap Target mid-read. The protected
                // call methods already hold the reader lock when they get here, and
                // ReaderWriterLock lets the same thread take it again.
                if (mObjectInfo == null)
                {
                    mTargetLock.AcquireReaderLock(Timeout.Infinite);
                    try
                    {
                        remoteHandle = Target.Uri.ObjectId;
                    }
                    finally
                    {
                        mTargetLock.ReleaseReaderLock();
                    }
                }
                else
                {
                    // A wrapped remote object keeps the handle it was given, whichever target it
                    // is currently attached to.
                    return mObjectInfo.Handle;
                }

                return remoteHandle;
            }
        }

        /// <summary>
        /// Finalizor - this really should never be called since the child classes will implement Dispose(bool)
        /// </summary>
        ~BaseTranslatorObject()
        {
            // Reached only when Dispose was never called, because Dispose suppresses finalization;
            // disposing is passed as false.
            if (!mIsDisposed)
            {
                mIsDisposed = true;
                
                Dispose(false);
            }            
        }

        #region Public Methods

        /// <summary>
        /// Convert an enumerable class into an array of ObjectInfo objects
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static IEnumerable<ObjectInfo> CreateObjectInfoParams(IEnumerable<object> values)
        {
            // A null sequence yields an empty list rather than null, so callers can always pass
            // the result straight to the target. Values are converted in the same order as the
            // input.
            var objInfos = new List<ObjectInfo>();

            if (values == null)
            {
                return objInfos;
            }

            foreach (var value in values)
            {
                var objInfo = CreateObjectInfo(value);
                objInfos.Add(objInfo);
            }

            return objInfos;
        }

        /// <summary>
        /// Create an object info for a specific input value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static ObjectInfo CreateObjectInfo(object value)
        {
            // A translator object is sent as its own reference info, so an argument that already
            // wraps a remote object reaches the remote side as that object.
            if (value is BaseTranslatorObject tValue)
            {
                return tValue.GetObjectInfo();
            }
            var objInfo = ObjectInfoHelper.CreateObjectInfo(value);
            // Any other value must convert to a by-value ObjectInfo. If the helper marks it as a
            // reference, the call fails with an exception naming the value's type, and nothing is
            // sent.
            if (objInfo.IsReference)
            {
                ThrowCannotSendReferenceRemotely(value.GetType());
            }
            return objInfo;
        }        

        /// <summary>
        /// Attaches the object to a different instance of the control.
        /// IF - there are child objects also out there, they are reattach on the remote side immediately, so - eventually,
        /// details of the object type will work.  In the mean time, the object will be untyped.
        /// Used for reinitialising the control and handling detached flow cases.
        /// </summary>
        /// <param name="target"></param>
        public void SetTarget(VirtualControl target)
        {
            // The writer lock waits until every call holding the reader lock has finished, and
            // blocks new calls until the new target is stored. The ObjectInfo is not changed, so a
            // wrapped remote object keeps its handle on the new target.
            mTargetLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                Target = target;
            }
            finally
            {
                mTargetLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Attaches the object to a different instance of the control.
        /// IF - there are child objects also out there, they are reattach on the remote side immediately, so - eventually,
        /// details of the object type will work.  In the mean time, the object will be untyped.
        /// Used for reinitialising the control and handling detached flow cases.
        /// </summary>
        /// <param name="target"></param>
        public void SetTarget(VirtualControlContainer target)
        {
            // A container target is swapped under the writer lock exactly as in the VirtualControl
            // overload.
            mTargetLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                Target = target;
            }
            finally
            {
                mTargetLock.ReleaseWriterLock();
            }
        } 

        /// <summary>
        /// Get the object info for the current instance
        /// </summary>
        /// <returns></returns>
        public ObjectInfo GetObjectInfo()
        {
            // For a wrapper of the control itself, a reference ObjectInfo is built on each call
            // from the current Target's native type name and object id, so it follows any
            // retargeting; this read takes no lock.
            if (mObjectInfo == null)
            {
                var ret = new ObjectInfo
                {
                    TypeName = Target.NativeControlTypeName,
                    IsReference = true,
                    Handle = Target.Uri.ObjectId
                };
                return ret;
            }
            return mObjectInfo;
        }

        /// <summary>
        /// Get the underlying interface
        /// </summary>
        /// <returns></returns>
        public IExpressVirtualControl GetVirtualControl()
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                // Returns the target as it is at this moment; a later SetTarget does not change
                // the returned reference.
                return Target;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        } 
        
        /// <summary>
        /// Convert an object info to an actual local reference. IF the object info is referneced
        /// a new type specific object will be returned
        /// </summary>
        /// <param name="objectInfo"></param>
        /// <returns></returns>
        public object ConvertObjectInfo(ObjectInfo objectInfo)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException("objectInfo");
            }

            // Reference results become a fresh wrapper from the subclass's CreateNewObject; value
            // results are turned into plain local objects by the helper.
            if (objectInfo.IsReference)
            {
                return CreateNewObject(objectInfo);
            }

            return ObjectInfoHelper.ConvertToActualObject(objectInfo, null);
        }
                
        #endregion

        #region Protected Methods       

        /// <summary>
        /// Invokes a property getter on a remote object
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <returns>Property value on the remote side</returns>
        protected object GetProperty(string propertyName)
        {
            // Every protected remote call follows the same steps under the reader lock: verify the
            // target, send the request with this object's handle, let ReturnInfo.Validate check
            // the reply and extract its ObjectInfo, then convert it. The reader lock lets several
            // calls run at once while keeping SetTarget out until they finish.
            mTargetLock.AcquireReaderLock(Timeout.Infinite);

            try
            {
                VerifyTarget();

                var returnInfo = Target.GetProperty(RemoteHandle, propertyName);

                var objectInfo = ReturnInfo.Validate(returnInfo);

                return ConvertObjectInfo(objectInfo);
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }    
        }

        /// <summary>
        /// Invokes a property setter on a remote object
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        /// <param name="value">Value to set into the obejct</param>
        protected void SetProperty(string propertyName, object value)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();

                // The value is converted before the remote call, so a value that can only be sent
                // by reference throws here and nothing reaches the remote side.
                var objectInfo = CreateObjectInfo(value);

                var returnInfo = Target.SetProperty(RemoteHandle, propertyName, objectInfo);

                // Only the validation matters here; a setter has no result to return.
                ReturnInfo.Validate(returnInfo);
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Invokes a method on a remote object
        /// </summary>
        /// <param name="methodName">Name of the method</param>
        /// <param name="paramArray">Parameter list for the method</param>
        /// <returns>Method return value</returns>
        protected object InvokeMethod(string methodName, params object[] paramArray)
        {
            //See if the method name and parameters are a special name and parameters
            //Used to expose methods directly on the target (invoker) - the
            //Mainly for debugging purposes
            object returnValue;
            // Special names are checked before the lock is taken, and the calls they forward to
            // take the reader lock themselves.
            if (TryInvokeSpecialMethod(methodName, paramArray, out returnValue))
            {
                return returnValue;
            }

            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();

                var objInfos = CreateObjectInfoParams(paramArray);

                var returnInfo = Target.InvokeMethod(RemoteHandle, methodName, objInfos);

                var objectInfo = ReturnInfo.Validate(returnInfo);

                #region Convert Out Params

                // Out parameters are written back into the caller's params array at the index the
                // remote side reports. For example, an out value at index 1 replaces
                // paramArray[1], so a caller passing an explicit array sees the new values after
                // the call.
                foreach (var outParam in returnInfo.OutParamInfos)
                {
                    paramArray[outParam.Index] = ConvertObjectInfo(outParam.ValueInfo);
                }

                #endregion

                // The return value is converted last, after the out parameters have been copied.
                var converted = ConvertObjectInfo(objectInfo);

                return converted;
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Invokes an indexer on a remote object
        /// </summary>
        /// <param name="paramArray">List of indexer values</param>
        /// <returns>Value from the indexer on the remote object</returns>
        protected object GetIndexValue(params object[] paramArray)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                VerifyTarget();

                IEnumerable<ObjectInfo> objInfos = CreateObjectInfoParams(paramArray);

                // The indexer arguments are sent in order as a list; a null array sends an empty
                // list.
                var returnInfo = Target.GetIndexValue(RemoteHandle, objInfos);

                var objectInfo = ReturnInfo.Validate(returnInfo);

                return ConvertObjectInfo(objectInfo);
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Invokes a subscribe event on a remote object - actual callbacks are still dependent on the subscription method used
        /// in the initialisation flow.
        /// </summary>
        /// <param name="eventName">Name of event</param>
        protected void SubscribeToEvent(string eventName)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);

            try
            {
                VerifyTarget();

                // Nothing is returned or validated here, unlike the property and method calls.
                Target.SubscribeToEvent(RemoteHandle, eventName);
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Invokes an unsubscribe event on a remote object - actual callbacks are still dependent on the subscription method used
        /// in the initialisation flow.
        /// </summary>
        /// <param name="eventName">Name of event</param>
        protected void UnsubscribeFromEvent(string eventName)
        {
            mTargetLock.AcquireReaderLock(Timeout.Infinite);

            try
            {
                VerifyTarget();

                Target.UnsubscribeFromEvent(RemoteHandle, eventName);
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Private methdos to exdpose special functionality through the target.
        /// This methods aren't exposed directly to the script, but is
        /// handled by the underlying proxy to invoke specific service methods
        /// on the remote side.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="paramArray"></param>
        /// <param name="returnValue"></param>
        /// <returns></returns>
        private bool TryInvokeSpecialMethod(string methodName, object[] paramArray, out object returnValue)
        {
            returnValue = null;
            // Four script-level names are handled locally, and each needs a non-blank name
            // argument. GetType with one argument invokes the remote method named by that argument
            // with a null parameter array, which CreateObjectInfoParams turns into an empty list.
            // GetProperty and SetProperty, with one or two arguments, call the property paths by
            // name. InvokeMethod with at least one argument calls the method named by its first
            // argument. A blank or null name, or any other argument count, returns false, so the
            // call goes to the remote side under its literal name.
            if (methodName == "GetType" && paramArray.Length == 1)
            {
                var typeName = paramArray[0]?.ToString();
                if (string.IsNullOrWhiteSpace(typeName))
                {
                    return false;
                }
                returnValue = InvokeMethod(typeName, null);
                return true;
            }
            else if (methodName == "GetProperty" && paramArray.Length == 1)
            {
                var propName = paramArray[0]?.ToString();
                if (string.IsNullOrWhiteSpace(propName))
                {
                    return false;
                }
                returnValue = GetProperty(propName);
                return true;
            }
            else if (methodName == "SetProperty" && paramArray.Length == 2)
            {
                var propName = paramArray[0]?.ToString();
                if (string.IsNullOrWhiteSpace(propName))
                {
                    return false;
                }
                var propValue = paramArray[1];
                SetProperty(propName, propValue);
                return true;
            }
            else if (methodName == "InvokeMethod" && paramArray.Length > 0)
            {
                var name = paramArray[0]?.ToString();
                if (string.IsNullOrWhiteSpace(name))
                {
                    return false;
                }
                // The name is dropped and the remaining arguments shift down one place. For
                // example, InvokeMethod("Add", 3, 4) calls Add with [3, 4], and
                // InvokeMethod("Refresh") calls Refresh with an empty array. Out parameters are
                // written into this new array, not the caller's original one.
                var newParamArray = new object[paramArray.Length - 1];
                if (newParamArray.Length > 0)
                {
                    Array.Copy(paramArray, 1, newParamArray, 0, newParamArray.Length);
                }
                returnValue = InvokeMethod(name, newParamArray);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check and verify that the target is valid.  This is used in all calls to prevent remote calls on null objects and other incorrect states
        /// </summary>
        private void VerifyTarget()
        {
            // Called inside the reader lock, so the Target checked here is the same one the
            // following remote call uses.
            if (Target == null)
            {
                throw new ApplicationException("Control is not created");
            }

            if (!Target.IsAttached)
            {
                throw new ApplicationException("Control is not attached");
            }
        }

        #endregion

        #region Both Helper Methods

        /// <summary>
        /// Throws a cannot send Object.Reference remotely.
        /// This is to tell scripters that they cannot pass object references to arguments (they must always pass by value)
        /// or through a return value.  Consumers of object references need to use CreateInstance() calls and use a local
        /// variable to pass in to the remote calls
        /// </summary>
        /// <param name="type"></param>
        private static void ThrowCannotSendReferenceRemotely(Type type)
        {
            throw new ApplicationException("Cannot send object reference to remote application. Either pass in an existing reference to a remote object or use CreateInstance() to create an instance remotely. Type: '" + type.FullName + "'");
        }

        #endregion

        #region Compare and Hash Code Properties

        /// <summary>
        /// Two base translator objects are the same is the target control and object info references are the same
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        /// <returns></returns>
        protected static bool Compare(BaseTranslatorObject obj1, BaseTranslatorObject obj2)
        {
            // Equality is by remote identity. Two references are equal when they are the same
            // wrapper, or when they sit on the same Target instance and either both stand for the
            // control itself or both hold the same handle. For example, two separate wrappers for
            // handle 42 on one target are equal, while that handle on two different targets is
            // not.
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }
            else if (obj1 is null || obj2 is null)
            {
                return false;
            }
            else if (!ReferenceEquals(obj1.Target, obj2.Target))
            {
                return false;
            }

            //both object handles are null, so return that they are the same
            if (obj1.mObjectInfo is null && obj2.mObjectInfo is null)
            {
                return true;
            }
            else if (obj1.mObjectInfo != null && obj2.mObjectInfo is null)
            {
                return false;
            }
            else if (obj1.mObjectInfo is null && obj2.mObjectInfo != null)
            {
                return false;
            }

            //Otherwise default to target object info handles being the same in the same Express instance (same default target instance)
            return obj1.mObjectInfo.Handle == obj2.mObjectInfo.Handle;
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator ==(BaseTranslatorObject a, BaseTranslatorObject b)
        {
            return Compare(a, b);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool operator !=(BaseTranslatorObject a, BaseTranslatorObject b)
        {
            return !Compare(a, b);
        }

        /// <summary>
        /// Equals override to support comparison operatores
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Any argument that is not a translator object becomes null through the as cast, so
            // comparing with another type returns false.
            return Compare(this, obj as BaseTranslatorObject);
        }

        /// <summary>
        /// Get the hashcode for the object.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Wrappers of remote objects hash by handle, matching the handle comparison in
            // Compare; wrappers of the control itself fall back to the base hash.
            if (mObjectInfo != null)
            {
                return mObjectInfo.Handle.GetHashCode();
            }
            //This will be the underlying type (VirtaulControl or VirtualControlContainer) plus the internal virtual control definition
            else
            {
                return base.GetHashCode();
            }
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Dispose method - must be called to free resources
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeat calls do nothing, and suppressing finalization stops the
            // finalizer from releasing the handle a second time.
            if (!mIsDisposed)
            {
                mIsDisposed = true;
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Actual disposor that does the heavy lifting when it comes to freeing resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only a wrapper that holds its own ObjectInfo asks the target to release the remote
            // object; a wrapper of the control itself releases nothing remotely. The reader lock
            // keeps SetTarget from changing Target during the release.
            mTargetLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (Target != null && mObjectInfo != null)
                {
                    try
                    {
                        Target.DisposeObject(mObjectInfo.Handle);
                    }
                    catch (Exception ex)
                    {
                        // A failed release is traced and published but not rethrown, so disposal
                        // carries on.
                        Diagnostic.TraceError($"Error dereferencing object.  handle: {mObjectInfo.Handle}");

                        //Maybe don't need to publish - this could just be a pipe shutdown issue
                        Diagnostic.PublishException(ex, null);
                    }
                }
            }
            finally
            {
                mTargetLock.ReleaseReaderLock();
            }
        }

        #endregion
    }
}
