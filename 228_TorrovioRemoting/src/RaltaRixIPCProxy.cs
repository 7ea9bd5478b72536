/*
 * Turns calls on an arbitrary interface into remoting messages addressed to an IpcUri and passes
 * them to an IInvokeManagementService. Factory methods build a DispatchProxy for the interface,
 * fill in its settings and register it with the service; Dispose unregisters it. Each call enters
 * Invoke(MethodInfo, object[]), which wraps it in a TorrovioMethodCall and hands it to the virtual
 * Invoke(IMessage). There the URI and proxy instance are attached, and the service runs the call
 * either directly or through BeginInvoke with a wait loop. Static helpers read a proxy's settings
 * back from an interface reference, and some proxies also carry a target type, native names and a
 * parent URI.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Virtual;
using RaltaRix.Interop.External.Windows;
using System.Runtime.CompilerServices;
using System.Threading;
using MethodAttributes = System.Reflection.MethodAttributes;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
using TraceCategory = RaltaRix.Diagnostics.TraceCategory;
using Torrovio.Interop;

namespace Torrovio.Remoting
{
	/// <summary>
	/// This class provides a DispatchProxy dynamic implementation of a virtual interface.	
	/// DispatchProxy instances are instantiated by the CreateProxy<T> factory method where
	/// T is the interface type.
	/// When proxies the calls it may do so either synchonously or asynchronously depending on the 
	/// property Synchronous.  In the asynchronous implementation, the proxy packages the 
	/// request and then waits for a response.
	/// </summary>
	public class RaltaRixIPCProxy : DispatchProxy, IDisposable
	{
		/// <summary>
		/// Compared by full name, ignoring case, with each attribute on the called method. A match
		/// forces the BeginInvoke path even on a synchronous proxy, and the attribute type needs no
		/// compile-time reference.
		/// </summary>
		const string ASYNC_ATTRIBUTE = "RaltaRix.Virtual.Interfaces.IpcAsyncAttribute";

		private bool mDisplayMessageObjectContents;

		private IInvokeManagementService mInvokeManagement;
		private Type mType;
		private IpcUri mIpcUri;
		private bool mSynchronous;
		private bool mSupportsDirectGenericEvents = false;

		/// <summary>
		/// This flag and the four fields after it are filled only by the CreateProxyByType overload
		/// that takes an associated target type; GetTransparentProxy resets the flag to false.
		/// </summary>
		private bool mProvidesAssociatedTargetType = false;
		private Type mAssociatedVirtualTargetType;
		private IpcUri mParentUri;
		private string mNativeTypeName;
		private string mNativeVersion;

		//-----------------------------------------------------------------------
		//Constructor required for DispatchProxy.Create in CreateProxy<>, do not remove!
		public RaltaRixIPCProxy()
		{
		}

		//----------------------------------------------------------------------
		public IpcUri Uri 
		{
			get
			{
				return mIpcUri;
			}
			set
			{
				mIpcUri = value;
			}
		}
		//----------------------------------------------------------------------
		public IInvokeManagementService InvokeManagement
		{
			get
			{
				return mInvokeManagement;
			}
			set
			{
				mInvokeManagement = value;
			}
		}
		//----------------------------------------------------------------------
		public bool DisplayMessageObjectContents
		{
			get
			{
				return mDisplayMessageObjectContents;
			}
			set
			{
				mDisplayMessageObjectContents = value;
			}
		}
		//----------------------------------------------------------------------
		public Type UnderlyingType 
		{
			get
			{
				return mType;
			}
		}				
		//----------------------------------------------------------------------
		public bool Synchronous
		{
			get
			{
				return mSynchronous;
			}
			set
			{
				mSynchronous = value;
			}
		}
		//----------------------------------------------------------------------
		public bool SupportsDirectGenericEvents
		{
			get
			{
				return mSupportsDirectGenericEvents;
			}
			set
			{
				mSupportsDirectGenericEvents = value;
			}
		}
		//----------------------------------------------------------------------
		public bool ProvidesAssociatedAssociatedTargetType
		{
			get
			{
				return mProvidesAssociatedTargetType;
			}
		}
		//----------------------------------------------------------------------
		public Type AssociatedTargetType
		{
			get
			{
				return mAssociatedVirtualTargetType;
			}
		}
		//----------------------------------------------------------------------
		public string NativeTypeName
		{
			get
			{
				return mNativeTypeName;
			}
		}
		//----------------------------------------------------------------------
		public string NativeVersion
		{
			get
			{
				return mNativeVersion;
			}
		}
		//----------------------------------------------------------------------
		public IpcUri ParentUri
		{
			get
			{
				return mParentUri;
			}
		}

		
		//----------------------------------------------------------------------
		public static bool IsVirtualInterface(object o)
		{
			// Event proxies count too, since they derive from this class.
			return o != null && o is RaltaRixIPCProxy; 
		}
		//----------------------------------------------------------------------
		//Primary factory method for creating a new proxy for calling methods on an IPC endpoint
		public static T CreateProxy<T>(IpcUri uri, IInvokeManagementService invokeService, bool invokeSynchronous, bool supportsDirectGenericEvents = false)
		{
			// The interface's assembly is added to the service's InterfaceIdResolutionService
			// before the proxy is built and registered.
			Type interfaceType = typeof(T);
		    var interfaceTypeAssembly = interfaceType.Assembly;
		    invokeService.InterfaceIdResolutionService.AddAssembly(interfaceTypeAssembly);
			return GetTransparentProxy<T, RaltaRixIPCProxy>(interfaceType, uri, invokeService, invokeSynchronous, supportsDirectGenericEvents);
		}
		//----------------------------------------------------------------------
		//Factory method for creating a new proxy for calling methods on an IPC endpoint
		public static object CreateProxyByType(Type interfaceType, IpcUri uri, IInvokeManagementService invokeService, bool invokeSynchronous, bool supportsDirectGenericEvents = false)
		{
			//find the generic factory method so we can create a virtual interface based on the interface type		   
			MethodInfo createMethod = typeof(RaltaRixIPCProxy).GetMethod("CreateProxy", new Type[] { typeof(IpcUri), typeof(IInvokeManagementService), typeof(bool), typeof(bool) });
			// The lookup finds the four-parameter CreateProxy, because an optional parameter still
			// counts in the signature. Closing it over interfaceType lets a Type known only at run
			// time use the generic factory. Exceptions thrown by the factory reach the caller
			// wrapped in TargetInvocationException.
			MethodInfo genericCreateMethod = createMethod.MakeGenericMethod(new[] { interfaceType });		 
			return genericCreateMethod.Invoke(null, new object[] { uri, invokeService, invokeSynchronous, supportsDirectGenericEvents });
		}
		
		//----------------------------------------------------------------------
		//For proxies pointing to another control, we need to set parent 
		public static object CreateProxyByType(IInvokeManagementService invokeManagementService, ITypeResolutionService typeResolutionService, String virtualInterfaceTypeName, String virtualTargetTypeName, String nativeTypeName, String nativeVersion, IpcUri uri, object parentUri)
		{
			// Both names go through the given ITypeResolutionService. The proxy is always built
			// synchronous, and parentUri must be an IpcUri or null, or the cast throws.
			Type virtualInterfaceType = typeResolutionService.GetType(virtualInterfaceTypeName);
			Type virtualTargetType    = typeResolutionService.GetType(virtualTargetTypeName);
			return CreateProxyByType(virtualInterfaceType, virtualTargetType, nativeTypeName, nativeVersion, uri, (IpcUri)parentUri, invokeManagementService, true);
		}
		
		//----------------------------------------------------------------------
		//For proxies pointing to another control, we need to set parent 
		public static object CreateProxyByType(Type interfaceType, Type associatedTargetType, string nativeTypeName, string nativeVersion, IpcUri uri, IpcUri parentUri, IInvokeManagementService invokeService, bool invokeSynchronous)
		{
			// The plain proxy is built and registered first, then marked as providing an
			// associated target type and given the native names and parent URI.
			object proxy = CreateProxyByType(interfaceType, uri, invokeService, invokeSynchronous);

			RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)proxy;
			dispatchProxy.mProvidesAssociatedTargetType = true;
			dispatchProxy.mAssociatedVirtualTargetType = associatedTargetType;
			dispatchProxy.mParentUri = parentUri;
			dispatchProxy.mNativeTypeName = nativeTypeName;
			dispatchProxy.mNativeVersion = nativeVersion;


			return proxy;
		}
		//----------------------------------------------------------------------
		public static bool ProvidesAssociatedVirtualTargetType(Object virtualInterface)
		{
			// These static readers take the interface reference handed out by the factories, which
			// is the proxy object itself. Any other object throws ApplicationException, and a null
			// argument throws NullReferenceException when its type is read for the message.
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				return dispatchProxy.ProvidesAssociatedAssociatedTargetType;
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static Type GetAssociatedVirtualTargetType(Object virtualInterface)
		{
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				// Asking for the target type of a proxy not built with one throws rather than
				// returning null.
				if(dispatchProxy.ProvidesAssociatedAssociatedTargetType)
					return dispatchProxy.AssociatedTargetType;
				else
					throw new ApplicationException(string.Format("Proxy with URI {0} was not setup to provide associated target type", dispatchProxy.Uri));
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static string GetNativeTypeName(Object virtualInterface)
		{
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				return dispatchProxy.NativeTypeName;
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static string GetNativeVersion(Object virtualInterface)
		{
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				return dispatchProxy.NativeVersion;
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static IpcUri GetUri(Object virtualInterface)
		{
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				return dispatchProxy.Uri;
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static IpcUri GetParentUri(Object virtualInterface)
		{
			if(virtualInterface is RaltaRixIPCProxy)
			{
				RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
				return dispatchProxy.ParentUri;
			}
			else
				throw new ApplicationException(string.Format("DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));
		}
		//----------------------------------------------------------------------
		public static bool ControlSupportsDirectGenericEvents(Object virtualInterface)
		{			
			// Unlike the other readers, this never throws: a non-proxy is traced as an error, any
			// exception (such as from a null argument) is published, and both cases give false.
			try
			{
				if(virtualInterface is RaltaRixIPCProxy)
				{
                    RaltaRixIPCProxy dispatchProxy = (RaltaRixIPCProxy)virtualInterface;
                    return dispatchProxy.SupportsDirectGenericEvents;
				}					
				else
					Diagnostic.TraceError(global::RaltaRix.Diagnostics.TraceCategory.EVENTS,
					string.Format("RaltaRixIPCProxy.ControlSupportsGenericEvents: DispatchProxy for TransparentProxy {0} is not an RaltaRixIPCProxy", virtualInterface.GetType()));

			}
			catch(Exception e)
			{
				Diagnostic.PublishException(e);
			}

			return false;
		}

		//-----------------------------------------------------------------------
		protected override object Invoke(MethodInfo targetMethod, object[] args)
		{
		    // The call is packaged as a TorrovioMethodCall carrying the declaring type's
		    // assembly-qualified name; Args and InArgs are given the same array.
		    var torrovioCall = new TorrovioMethodCall();
		    torrovioCall.MethodBase = targetMethod;
		    torrovioCall.MethodName = targetMethod.Name;
		    torrovioCall.TypeName = targetMethod.DeclaringType.AssemblyQualifiedName;
		    torrovioCall.Args = args;
		    torrovioCall.InArgs = args;
		    torrovioCall.ArgCount = args.Length;

			// An exception carried in the reply, including a cancelled wait or an unsupported
			// object method, is rethrown to the caller; otherwise the reply's return value is the
			// call's result.
			var retVal = Invoke(torrovioCall)  as IMethodReturnMessage;
			if(retVal.Exception != null)
				throw retVal.Exception;

			return retVal.ReturnValue;
		}
		//-----------------------------------------------------------------------
		protected static T GetTransparentProxy<T, TProxy>(Type interfaceType, IpcUri uri, IInvokeManagementService invokeService, bool invokeSynchronous, bool supportsDirectGenericEvents = false) where TProxy : RaltaRixIPCProxy, new()
		{						   
			// DispatchProxy.Create needs TProxy to have a public parameterless constructor, which
			// is why the empty constructor exists. The object it returns both implements T and is
			// a TProxy.
			object transparentProxy = DispatchProxy.Create<T, TProxy>();
			TProxy dispatchProxy = (TProxy)transparentProxy;
			dispatchProxy.mProvidesAssociatedTargetType = false;
			dispatchProxy.mType = interfaceType;
			dispatchProxy.DisplayMessageObjectContents = false;
			dispatchProxy.InvokeManagement = invokeService;
			dispatchProxy.Uri = uri;
			dispatchProxy.Synchronous = invokeSynchronous;
			dispatchProxy.SupportsDirectGenericEvents = supportsDirectGenericEvents;

			// Register the proxy with the invoke management we're using for it
			invokeService.RegisterProxy(dispatchProxy);

			// By this point the proxy is registered with invokeService; Dispose is the matching
			// call that unregisters it.
			return (T)transparentProxy;
		}
		//----------------------------------------------------------------------
		protected virtual IMessage Invoke(IMessage msg)
		{
			string messageText = "RaltaRixIPCProxy.Invoke:";

			IMethodCallMessage methodCallMessage = (IMethodCallMessage)msg;
			MethodBase methodBase = methodCallMessage.MethodBase;


			// Object methods never leave the process. GetType returns the proxied interface type
			// rather than the proxy class, and unsupported methods come back as an exception in
			// the ReturnMessage.
			if(methodBase.DeclaringType == typeof(object))
			{				
				// Create an imessage that represents the return value of the object methods
				IMessage retMessage;
				switch(methodBase.Name)
				{
					case "GetHashCode":
						retMessage = new ReturnMessage(this.GetHashCode(), null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
						break;
					case "GetType":
						retMessage = new ReturnMessage(mType, null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
						break;
					case "ToString":
						retMessage = new ReturnMessage(mType.ToString(), null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
						break;
					default:
						retMessage = new ReturnMessage(new Exception("Unsupported method " + methodBase.Name), methodCallMessage);
						break;
				}	 			
				return retMessage;
			}


			// Currently we only support IMethodCallMessage's
			if((msg as IMethodCallMessage) == null)
			{
				throw new ArgumentException("Invoke only supported for method calls");
			}
		   
			// The real address travels under __IpcUri, which RemotingHelper.GetUri reads, and the
			// proxy instance travels under __ProxyInstance.
			msg.Properties["__Uri"] = "<invalid URI.  Use __IpcUri instead>";
			msg.Properties["__IpcUri"] = mIpcUri;
		    msg.Properties["__ProxyInstance"] = this;


		    if (mDisplayMessageObjectContents)
		        RemotingHelper.PrintIMessage(msg, "Invoke IMessage");


            //determine if the method has the [IpcAsync] attribute applied
		    bool forceAsync = false;
		    // GetCustomAttributes(true) also returns inherited attributes, and the loop stops at
		    // the first match.
		    foreach (object attr in methodBase.GetCustomAttributes(true))
		    {
		        if ( ASYNC_ATTRIBUTE.Equals(attr.GetType().FullName,StringComparison.OrdinalIgnoreCase))
		        {		            
		            forceAsync = true;
		            break;
		        }
            }


			IMessage retVal;									 
            // A synchronous proxy calls Invoke and returns its reply directly. An asynchronous
            // proxy, or any method marked with the async attribute, takes the BeginInvoke path,
            // which still blocks this thread until the reply arrives or the user cancels.
            if (mSynchronous && !forceAsync)
            {
                retVal = mInvokeManagement.Invoke((IMethodCallMessage)msg);				        
			}
			else
			{
				Diagnostic.TraceVerbose(TraceCategory.EVENTS, $"{messageText} Invoke of '{methodBase.DeclaringType?.FullName}' {methodBase.Name} to run asynchronously");
				IInvokeWait asyncResult = mInvokeManagement.BeginInvoke((IMethodCallMessage)msg);

				bool bCancelWait = false;
				try
				{
					// Waits in slices of 60000 ms and, after each slice that ends without a reply,
					// asks the user whether to go on. For a reply that takes 150 s and a user who
					// clicks OK each time, the box appears twice, at about 60 s and 120 s, and the
					// third wait ends the loop.
					for(;;)
					{
						if(asyncResult.WaitForInvokeCompletion(60000))
							break;

						int nDlgResult = User.MessageBox(IntPtr.Zero, "Timeout waiting for response to invocation of " + methodBase.Name + ".  Click OK to keep waiting or Cancel to discontinue", "Timeout", 0x31);
						if(nDlgResult == 2)//User clicked cancel 
						{
							bCancelWait = true;
							break;
						}					
					}
				}
				finally
				{
					// Runs on every exit from the wait, including cancellation and exceptions. A
					// handle count other than two is traced as a possible leak, but whatever
					// handles are present are still freed.
					if (asyncResult.SharedMemoryHandles.Count != 2)
					{
						Diagnostic.TraceError(TraceCategory.WINDOWS, "Failed to free a Shared Memory handle for an async IPC invoke. Shared Memory may be leaked!");
					}
					// Each handle is freed repeatedly until FreeSharedMemory returns zero or less.
					foreach (IntPtr handle in asyncResult.SharedMemoryHandles)
					{
						while (SharedMemoryInterop.FreeSharedMemory(handle) > 0) ;
					}
				}

				// A cancelled wait returns an error reply without calling CompleteBeginInvoke or
				// reading the result.
				if(bCancelWait)		
					return new ReturnMessage(new Exception("Invocation cancelled by user"), (IMethodCallMessage)msg);

				// CompleteBeginInvoke runs before Result is read, and the wait object is disposed
				// once its reply has been taken.
				mInvokeManagement.CompleteBeginInvoke(asyncResult);
				retVal = asyncResult.Result;
				asyncResult.Dispose();
			}

			return retVal;

		}

		public void Dispose()
		{
			// Removes the proxy from the service it was registered with in GetTransparentProxy.
			mInvokeManagement.UnregisterProxy(this);
		}
	}
}
