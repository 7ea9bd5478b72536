/*
 * Runs reflection-based property gets and sets, method calls and delegate calls on the thread that
 * owns the target, and keeps a stack of hidden Windows Forms controls used to marshal service
 * lookups at design time. Each member accessor picks the object whose thread is checked
 * (baseInstance if given, else instance) and resolves the real target through GetInstance. It
 * remaps interface members to the runtime type, then calls directly or marshals through
 * ISynchronizeInvoke, trying the object itself first and then whatever a TypeProxy returns.
 * Marshaled calls go through callbacks that log failures with component details before rethrowing.
 * CreateInvokeControl and DestroyInvokeControl push and pop controls on the master control's
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Specialized;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.DynamicMembers.Extensions;

namespace RaltaRix.Utils
{
    public static class SafeInvokeHelper
    {
        /// <summary>
        /// Resolves the member's real target through the GetInstance extension. If that target
        /// implements IInvokable, PreInvoke is called on it before it is returned, so every
        /// accessor that passes through here triggers that hook once per call.
        /// </summary>
        private static object GetInstance(object instance, MemberInfo memberInfo)
        {
            instance = instance.GetInstance(memberInfo);

            var invokable = instance as IInvokable;
            if (invokable != null)
            {
                invokable.PreInvoke();
            }

            return instance;
        }

        /// <summary>
        /// Lookup body shared by both paths in GetService; it matches the GetServiceDelegate shape
        /// so it can be handed to Control.Invoke.
        /// </summary>
        private static object InternalGetService(Type serviceType, IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Returns the method to invoke on instance. A non-interface declaring type, or an
        /// interface the runtime type already implements, comes back unchanged. Otherwise the
        /// method is looked up on the runtime type by name and exact parameter types. instance may
        /// be null only when no remapping is needed.
        /// </summary>
        private static MethodInfo ValidateMethod(MethodInfo methodInfo, object instance)
        {
            if (methodInfo is null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            // if the method's declaring type is an interface we need to map it to the 
            // instance's implementation of the method.  We do this because most 
            // com classes marshaled as IDispatch end up marshaled with the last 
            // implemented interface and not the interface that contains the method
            if (methodInfo.DeclaringType != null && methodInfo.DeclaringType.IsInterface)
            {
                if (instance is null)
                {
                    throw new ArgumentNullException(nameof(instance));
                }

                Type instanceType = instance.GetType();

                // if the declaring type is not the same as the instance type and the 
                // declaring is not assignable from the instance type, we remap the method
                if (methodInfo.DeclaringType != instanceType &&
                    !methodInfo.DeclaringType.IsAssignableFrom(instanceType))
                {
                    // Parameter types form an exact signature, so an overload with the same name
                    // but other parameters is not picked; IFoo.Run(int) maps only to a public
                    // Run(int) on the instance type.
                    ParameterInfo[] args = methodInfo.GetParameters();
                    var argumentTypes = new Type[args.Length];
                    for (int ctr = 0; ctr < args.Length; ctr++)
                    {
                        argumentTypes[ctr] = args[ctr].ParameterType;
                    }
                    MethodInfo instanceMethodInfo = instanceType.GetMethod(methodInfo.Name, argumentTypes);

                    //if the method info could not be found and the instance supports the specified interface,
                    //we will continue with the original method info
                    if (instanceMethodInfo is null && ComObjectInterfaceSupported(instance, instanceType, methodInfo.DeclaringType))
                    {
                        instanceMethodInfo = methodInfo;
                    }

                    // if the mapped method could not be found we throw an exception
                    if (instanceMethodInfo is null)
                    {
                        // The message names the interface, the member and the runtime type, for
                        // example "Could not find method matching IFoo.Run on type: Bar".
                        string message = string.Format("Could not find method matching {0}.{1} on type: {2}",
                            methodInfo.DeclaringType.Name, methodInfo.Name, instanceType.Name);
                        throw new InvalidCastException(message);
                    }

                    methodInfo = instanceMethodInfo;
                }
            }

            return methodInfo;
        }

        /// <summary>
        /// Mirrors ValidateMethod for properties, except that the lookup uses the name only and
        /// compares no indexer parameters. Type.GetProperty(string) throws AmbiguousMatchException
        /// when the runtime type has more than one public property with that name.
        /// </summary>
        private static PropertyInfo ValidateProperty(PropertyInfo propertyInfo, object instance)
        {
            if (propertyInfo is null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            // if the property's declaring type is an interface we need to map it to the 
            // instance's implementation of the property.  We do this because most 
            // com classes marshaled as IDispatch end up marshaled with the last 
            // implemented interface and not the interface that contains the property
            if (propertyInfo.DeclaringType != null && propertyInfo.DeclaringType.IsInterface)
            {
                if (instance is null)
                {
                    throw new ArgumentNullException(nameof(instance));
                }

                Type instanceType = instance.GetType();

                // if the declaring type is not the same as the instance type and the 
                // declaring is not assignable from the instance type, we remap the method
                if (propertyInfo.DeclaringType != instanceType &&
                    !propertyInfo.DeclaringType.IsAssignableFrom(instanceType))
                {
                    PropertyInfo instancePropertyInfo = instanceType.GetProperty(propertyInfo.Name);

                    //if the property info could not be found and the instance supports the specified interface,
                    //we will continue with the original property info
                    if (instancePropertyInfo is null && ComObjectInterfaceSupported(instance, instanceType, propertyInfo.DeclaringType))
                    {
                        instancePropertyInfo = propertyInfo;
                    }

                    // if the mapped property could not be found we throw an exception
                    if (instancePropertyInfo is null)
                    {
                        string message = string.Format("Could not find member matching {0}.{1} on type: {2}",
                            propertyInfo.DeclaringType.Name, propertyInfo.Name, instanceType.Name);
                        throw new InvalidCastException(message);
                    }

                    propertyInfo = instancePropertyInfo;
                }
            }

            return propertyInfo;
        }

        /// <summary>
        /// Full name of the runtime type the CLR uses for COM objects that have no more specific
        /// managed wrapper; only this type triggers the QueryInterface probe.
        /// </summary>
        private const string COM_OBJECT_TYPE = "System.__ComObject";

        /// <summary>
        /// Answers whether a COM object supports interfaceType by asking its IUnknown for the
        /// interface's IID. A non-COM instance, or an interface whose GUID is empty, returns false.
        /// </summary>
        private static bool ComObjectInterfaceSupported(object instance, Type instanceType, Type interfaceType)
        {
            if (instanceType.FullName == COM_OBJECT_TYPE)
            {
                Guid iid = interfaceType.GUID;

                if (iid != Guid.Empty)
                {
                    IntPtr unknownPtr = Marshal.GetIUnknownForObject(instance);
                    if (unknownPtr != IntPtr.Zero)
                    {
                        // QueryInterface adds a reference when it succeeds, so both the IUnknown
                        // pointer and any returned interface pointer are released. Only whether a
                        // pointer came back is kept, not the pointer itself.
                        Marshal.QueryInterface(unknownPtr, ref iid, out IntPtr intPtr);
                        Marshal.Release(unknownPtr);

                        if (intPtr != IntPtr.Zero)
                        {
                            Marshal.Release(intPtr);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on the target's thread when a set is marshaled. Logging happens there, and a bare
        /// throw rethrows the same exception object with its stack.
        /// </summary>
        private static void SetPropertyValueCallback(object instance, PropertyInfo propertyInfo, object value)
        {
            try
            {
                propertyInfo.SetValue(instance, value, null);
            }
            catch (Exception ex)
            {
                LogException(ex, instance, propertyInfo);

                throw;
            }
        }

        /// <summary>
        /// Get counterpart of SetPropertyValueCallback, used only by marshaled gets; a direct get
        /// in GetPropertyValue is not logged.
        /// </summary>
        private static object GetPropertyValueCallback(object instance, PropertyInfo propertyInfo)
        {
            try
            {
                return propertyInfo.GetValue(instance, null);
            }
            catch (Exception ex)
            {
                LogException(ex, instance, propertyInfo);

                throw;
            }
        }

        /// <summary>
        /// Method-call counterpart. It receives the reflection wrapper, which LogException unwraps
        /// before publishing.
        /// </summary>
        private static object InvokeMethodCallback(object instance, MethodInfo methodInfo, object[] args)
        {
            try
            {
                return methodInfo.Invoke(instance, args);
            }
            catch (Exception ex)
            {
                LogException(ex, instance, methodInfo);

                throw;
            }
        }

        /// <summary>
        /// Publishes ex with three name/value entries: the component path, its unique id and the
        /// member name. A component whose designer component is found is named
        /// "designName.siteName", otherwise "Unknown DesignComp.siteName". A non-IComponent
        /// instance gets "Unknown" and "None".
        /// </summary>
        private static void LogException(Exception ex, object instance, MemberInfo memberInfo)
        {
            var component = instance as IComponent;

            string designComponentName;
            string designComponentId;
            if (component != null)
            {
                var designComponent = HierarchyHelper.GetDesignComponentForInstance(component);
                if (designComponent != null)
                {
                    // Either Site may be null. The null-conditional then yields null, which
                    // concatenation treats as empty, so a component with no site gives a name like
                    // "Form1.".
                    designComponentName = designComponent.Site?.Name + "." + component.Site?.Name;
                }
                else
                {
                    designComponentName = "Unknown DesignComp." + component.Site?.Name;
                }

                designComponentId = ExtendedProperty.GetUniqueId(component).ToString();
            }
            else
            {
                designComponentName = "Unknown";
                designComponentId = "None";
            }

            string memberName;
            if (memberInfo != null)
            {
                memberName = memberInfo.Name;
            }
            else
            {
                memberName = "Unknown";
            }

            // Reflection wraps the target's exception in TargetInvocationException, so the inner
            // one is published to show the real failure. Only one level is unwrapped.
            if (ex is TargetInvocationException)
            {
                ex = ex.InnerException;
            }

            // The capacity of 4 is only an initial size; three entries are added.
            var list = new NameValueCollection(4);
            list.Add("Component Name", designComponentName);
            list.Add("Component ID", designComponentId);
            list.Add("Member Name", memberName);
            Diagnostic.PublishException(ex, list);
        }


        /// <summary>
        /// Record of one pushed invoke control. Handle holds the window handle's text, captured at
        /// construction, which also forces the handle to be created; the text stays usable for
        /// tracing after the control is disposed.
        /// </summary>
        private class InvokeControlInfo
        {
            public readonly Control InvokeControl;
            public readonly bool DesignTime;
            public readonly string Handle;
            public InvokeControlInfo(Control invokeControl, bool designTime)
            {
                InvokeControl = invokeControl;
                DesignTime = designTime;
                Handle = invokeControl.Handle.ToString();
            }
        }

        /// <summary>
        /// Nothing in this class replaces the master control once it is set, and its thread is
        /// where invoke controls are created and destroyed. mInvokeControls is used as a stack
        /// whose top is mInvokeControl, and mDesignTime mirrors the top entry's flag.
        /// </summary>
        private static Control mMasterInvokeControl;
        private static Control mInvokeControl;
        private static List<InvokeControlInfo> mInvokeControls = new List<InvokeControlInfo>(2);
        private static bool mDesignTime;
        private static object mInvokeControlLock = new object();
        /// <summary>
        /// These three handlers only write traces; they change no state.
        /// </summary>
        private static void InvokeControl_HandleCreated(object sender, EventArgs e)
        {
            Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: handle created");
        }
        private static void InvokeControl_HandleDestroyed(object sender, EventArgs e)
        {
            Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: handle destroyed");
        }
        private static void MasterInvokeControl_HandleDestroyed(object sender, EventArgs e)
        {
            string message = "Safe invoke control: master control handle destroyed";
            Diagnostic.TraceInfo(TraceCategory.THREADING, message);
        }
        /// <summary>
        /// Returns the current top control, or null while no master control exists. Once a master
        /// exists, a missing, disposed or handleless current control is popped and a new
        /// design-time control is pushed. The check is repeated under the lock so that concurrent
        /// readers rebuild it only once.
        /// </summary>
        public static Control InvokeControl
        {
            get
            {
                if (mMasterInvokeControl != null)
                {
                    // If we do have an invoke control then lets make sure it is still valid
                    if (mInvokeControl == null || mInvokeControl.IsDisposed || !mInvokeControl.IsHandleCreated)
                    {
                        lock (mInvokeControlLock)
                        {
                            if (mInvokeControl == null || mInvokeControl.IsDisposed || !mInvokeControl.IsHandleCreated)
                            {
                                Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: invalid control state - recreating");
                                // Popping first keeps the stale entry off the stack. The popped
                                // entry is replaced by a fresh control rather than falling back to
                                // the entry below it.
                                if (mInvokeControl != null)
                                {
                                    DestroyInvokeControl();
                                }
                                CreateInvokeControl(true);
                                Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: invalid control state - recreated");
                            }
                        }
                    }
                }

                return mInvokeControl;
            }
        }

        /// <summary>
        /// Pushes a new hidden control with a created handle, makes it current and records
        /// designTime. The first call also creates the master control on the calling thread. Later
        /// calls from any other thread are forwarded to the master's thread with Invoke and return,
        /// so every control shares that thread.
        /// </summary>
        public static void CreateInvokeControl(bool designTime)
        {
            if (mMasterInvokeControl == null)
            {
                Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: creating master control");
                mMasterInvokeControl = new Control();
                mMasterInvokeControl.HandleDestroyed +=
                    new EventHandler(MasterInvokeControl_HandleDestroyed);
                // This creates the actual Handle.
                IntPtr ptr = mMasterInvokeControl.Handle;
                Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: created master control - " + ptr.ToString());
            }
            else if (mMasterInvokeControl.InvokeRequired)
            {
                mMasterInvokeControl.Invoke(new CreateInvokeControlDelegate(CreateInvokeControl), new object[] { designTime });
                return;
            }

            var newControl = new Control();
            newControl.HandleCreated += new EventHandler(InvokeControl_HandleCreated);
            newControl.HandleDestroyed += new EventHandler(InvokeControl_HandleDestroyed);
            // Forces creation of the new control's handle. HandleCreated is subscribed just
            // before, so its trace fires for this creation.
            IntPtr newControlHandle = newControl.Handle;
            mInvokeControls.Add(new InvokeControlInfo(newControl, designTime));
            mInvokeControl = newControl;
            mDesignTime = designTime;

            Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: created new control - " + newControlHandle.ToString());
        }

        private delegate void CreateInvokeControlDelegate(bool designTime);

        /// <summary>
        /// Pops the top control, disposes it if needed and unhooks its handlers, then makes the
        /// next entry current with its design-time flag. An empty stack leaves mInvokeControl null
        /// and mDesignTime false. The master control must already exist, because it is read first.
        /// </summary>
        public static void DestroyInvokeControl()
        {
            if (mMasterInvokeControl.InvokeRequired)
            {
                mMasterInvokeControl.Invoke(new DestroyInvokeControlDelegate(DestroyInvokeControl));
                return;
            }

            if (mInvokeControls.Count > 0)
            {
                InvokeControlInfo info = mInvokeControls[mInvokeControls.Count - 1];
                mInvokeControls.Remove(info);
                // Clearing here covers popping the last entry; the block below restores state when
                // entries remain.
                if (mInvokeControls.Count == 0)
                {
                    mInvokeControl = null;
                    mDesignTime = false;
                }

                Diagnostic.TraceInfo(TraceCategory.THREADING, "Safe invoke control: destroying an existing control - " + info.Handle);

                Control c = info.InvokeControl;
                if (!c.IsDisposed)
                {
                    c.Dispose();
                }
                // Handlers are removed after Dispose, so the HandleDestroyed trace still fires
                // while the handle is torn down.
                c.HandleCreated -= new EventHandler(InvokeControl_HandleCreated);
                c.HandleDestroyed -= new EventHandler(InvokeControl_HandleDestroyed);
            }

            if (mInvokeControls.Count > 0)
            {
                InvokeControlInfo info = mInvokeControls[mInvokeControls.Count - 1];
                mInvokeControl = info.InvokeControl;
                mDesignTime = info.DesignTime;
            }

        }

        private delegate void DestroyInvokeControlDelegate();

        /// <summary>
        /// Lookups are marshaled to the invoke control's thread only in design-time mode; otherwise
        /// the provider is called on the caller's thread. Reading InvokeControl may rebuild the
        /// control as that property describes.
        /// </summary>
        public static object GetService(Type serviceType, IServiceProvider serviceProvider)
        {
            object service;

            if (mDesignTime && InvokeControl.InvokeRequired)
            {
                service = InvokeControl.Invoke(new GetServiceDelegate(InternalGetService), new object[] { serviceType, serviceProvider });
            }
            else
            {
                service = InternalGetService(serviceType, serviceProvider);
            }

            return service;
        }

        private delegate object GetServiceDelegate(Type serviceType, IServiceProvider serviceProvider);

        /// <summary>
        /// With no separate thread owner, instance itself is checked for InvokeRequired.
        /// </summary>
        public static void SetPropertyValue(object instance, PropertyInfo propertyInfo, object value)
        {
            SetPropertyValue(null, instance, propertyInfo, value);
        }

        /// <summary>
        /// baseInstance, when given, only decides which thread runs the set; the value is written
        /// to the object resolved from instance. Here the target is resolved before the property is
        /// remapped, so ValidateProperty sees the resolved object. Reflection wrappers are
        /// unwrapped by the catch below.
        /// </summary>
        public static void SetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo, object value)
        {
            if (propertyInfo is null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            try
            {
                object invokeInstance;
                if (baseInstance != null)
                {
                    invokeInstance = baseInstance;
                }
                else
                {
                    invokeInstance = instance;
                }

                instance = GetInstance(instance, propertyInfo);
                propertyInfo = ValidateProperty(propertyInfo, instance);

                // The thread owner itself is tried first, then the object a TypeProxy wraps. Only
                // when neither needs marshaling does the set run on the current thread, and that
                // direct path skips the logging callback.
                if (invokeInstance is ISynchronizeInvoke invokable && invokable.InvokeRequired)
                {
                    var setPropertyDelegate = new SetPropertyDelegate(SetPropertyValueCallback);
                    invokable.Invoke(setPropertyDelegate, new object[] { instance, propertyInfo, value });
                }
                else
                {
                    var invManagment = (invokeInstance as TypeProxy)?.GetInstance() as ISynchronizeInvoke;
                    // BPD level thread safe logic
                    if (invManagment != null && invManagment.InvokeRequired)
                    {
                        var setPropertyDelegate = new SetPropertyDelegate(SetPropertyValueCallback);
                        invManagment.Invoke(setPropertyDelegate, new object[] { instance, propertyInfo, value });
                    }
                    else
                    {
                        propertyInfo.SetValue(instance, value, null);
                    }

                }
            }
            catch (TargetInvocationException ex)
            {
                // Rethrowing the inner exception gives callers the setter's own exception instead
                // of the reflection wrapper.
                throw ex.InnerException;
            }
        }

        public static object GetPropertyValue(object instance, PropertyInfo propertyInfo)
        {
            return GetPropertyValue(null, instance, propertyInfo);
        }

        /// <summary>
        /// Here the property is remapped against the passed instance before GetInstance resolves
        /// the target. Exceptions are not unwrapped: a direct get whose getter fails surfaces as
        /// TargetInvocationException.
        /// </summary>
        public static object GetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo)
        {
            propertyInfo = ValidateProperty(propertyInfo, instance);

            object invokeInstance;
            if (baseInstance != null)
            {
                invokeInstance = baseInstance;
            }
            else
            {
                invokeInstance = instance;
            }

            instance = GetInstance(instance, propertyInfo);

            object returnObj;
            // Uses the same two-level thread check as SetPropertyValue; on the marshaled path, the
            // value the callback returned comes back from Invoke.
            if (invokeInstance is ISynchronizeInvoke invokable && invokable.InvokeRequired)
            {
                var getPropertyDelegate = new GetPropertyDelegate(GetPropertyValueCallback);
                returnObj = invokable.Invoke(getPropertyDelegate, new object[] { instance, propertyInfo });
            }
            else
            {

                var invManagment = (invokeInstance as TypeProxy)?.GetInstance() as ISynchronizeInvoke;
                // BPD level thread safe logic
                if (invManagment != null && invManagment.InvokeRequired)
                {
                    var getPropertyDelegate = new GetPropertyDelegate(GetPropertyValueCallback);
                    returnObj = invManagment.Invoke(getPropertyDelegate, new object[] { instance, propertyInfo });
                }
                else
                {
                    returnObj = propertyInfo.GetValue(instance, null);
                }

            }

            return returnObj;
        }

        /// <summary>
        /// Looks up the name across public and non-public instance methods, then delegates to the
        /// MethodInfo overload. A missing method raises NullReferenceException naming it. An
        /// overloaded name makes GetMethod throw AmbiguousMatchException, which the paramTypes
        /// overload avoids.
        /// </summary>
        public static object Invoke(object instance, string methodName, object[] args)
        {
            MethodInfo methodInfo = instance.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (methodInfo is null)
            {
                throw new NullReferenceException("Could not find method named: " + methodName);
            }

            return Invoke(instance, methodInfo, args);
        }

        /// <summary>
        /// This lookup matches public methods only, by name and exact parameter types.
        /// </summary>
        public static object Invoke(object instance, string methodName, Type[] paramTypes, object[] args)
        {
            MethodInfo methodInfo = instance.GetType().GetMethod(methodName, paramTypes);
            if (methodInfo is null)
            {
                throw new NullReferenceException("Could not find method named: " + methodName);
            }

            return Invoke(instance, methodInfo, args);
        }

        public static object Invoke(object instance, MethodInfo methodInfo, object[] args)
        {
            return Invoke(null, instance, methodInfo, args);
        }

        /// <summary>
        /// Remaps the method against the passed instance and resolves the target. The call then
        /// runs on the thread of baseInstance or instance, or else on the proxied object's thread,
        /// or otherwise inline. A direct call reports the target's exception inside
        /// TargetInvocationException.
        /// </summary>
        public static object Invoke(object baseInstance, object instance, MethodInfo methodInfo, object[] args)
        {
            methodInfo = ValidateMethod(methodInfo, instance);

            object invokeInstance;
            if (baseInstance != null)
            {
                invokeInstance = baseInstance;
            }
            else
            {
                invokeInstance = instance;
            }

            instance = GetInstance(instance, methodInfo);

            object returnObj;
            if (invokeInstance is ISynchronizeInvoke invokable && invokable.InvokeRequired)
            {
                var invokeMethodDelegate = new InvokeMethodDelegate(InvokeMethodCallback);
                returnObj = invokable.Invoke(invokeMethodDelegate, new object[] { instance, methodInfo, args });
            }
            else
            {
                var invManagment = (invokeInstance as TypeProxy)?.GetInstance() as ISynchronizeInvoke;
                // BPD level thread safe logic
                if (invManagment != null && invManagment.InvokeRequired)
                {
                    var invokeMethodDelegate = new InvokeMethodDelegate(InvokeMethodCallback);
                    returnObj = invManagment.Invoke(invokeMethodDelegate, new object[] { instance, methodInfo, args });
                }
                else
                {
                    returnObj = methodInfo.Invoke(instance, args);
                }

            }

            return returnObj;
        }

        /// <summary>
        /// Uses the same thread selection for any delegate, but with no member remapping, no
        /// GetInstance or PreInvoke step and no logging. instance only picks the thread and is not
        /// passed to the delegate.
        /// </summary>
        public static object Invoke(object instance, Delegate delg, object[] args)
        {
            object returnObj;
            if (instance is ISynchronizeInvoke invokable && invokable.InvokeRequired)
            {
                returnObj = invokable.Invoke(delg, args);
            }
            else
            {
                var invManagment = (instance as TypeProxy)?.GetInstance() as ISynchronizeInvoke;
                // BPD level thread safe logic
                if (invManagment != null && invManagment.InvokeRequired)
                {
                    returnObj = invManagment.Invoke(delg, args);
                }
                else
                {
                    // DynamicInvoke wraps any exception thrown by the delegate in
                    // TargetInvocationException.
                    returnObj = delg.DynamicInvoke(args);
                }

            }

            return returnObj;
        }

		/// <summary>
		/// Runs invokeAction on a new STA thread and blocks until it ends, or inline when the
		/// caller is already STA. An exception from the action is captured on the worker and
		/// rethrown on the caller. A failure to create or run the thread is only logged, and null
		/// is then returned.
		/// </summary>
		public static object InvokeOnStaThread(Func<object> invokeAction)
		{
			if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
			{
				// Setup the APT
				object invResult = null;
				ExceptionDispatchInfo exceptionInfo = null;
				try
				{
					// The lambda writes the two captured locals; Join ensures those writes have
					// finished before they are read below.
					Thread thread = new Thread(() =>
					{
						try
						{
							invResult = invokeAction.Invoke();
						}
						catch (Exception exception)
						{
							exceptionInfo = ExceptionDispatchInfo.Capture(exception);
						}
					});
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
					thread.Join();
				}
				catch (Exception ex)
				{
					Diagnostic.TraceError(TraceCategory.THREADING, "Failed to create and use an STA thread for the invocation.");
					Diagnostic.PublishException(ex);
				}

				// Throwing through ExceptionDispatchInfo keeps the worker's stack trace and adds
				// the point of the rethrow.
				exceptionInfo?.Throw();
				return invResult;
			}
			else //Call it inline.
			{
                return invokeAction.Invoke();
            }

		}

		/// <summary>
		/// These signatures match the three callbacks, so each callback can be wrapped and passed
		/// to ISynchronizeInvoke.Invoke with an object[] of arguments in the same order.
		/// </summary>
		private delegate void SetPropertyDelegate(object instance, PropertyInfo propertyInfo, object value);
        private delegate object GetPropertyDelegate(object instance, PropertyInfo propertyInfo);
        private delegate object InvokeMethodDelegate(object instance, MethodInfo methodInfo, object[] args);
    }
}
