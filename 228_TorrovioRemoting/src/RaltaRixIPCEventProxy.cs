/*
 * Proxy for raising events: calls on the event interface become messages tagged with an event name
 * and go to the invoke service's RaiseEvent instead of Invoke. Object methods are answered
 * locally. When the proxy is not synchronous, the event is raised on a thread-pool thread and the
 * caller gets an empty result at once.
 */
using System;
using System.Reflection;

namespace Torrovio.Remoting
{
	/// <summary>
	/// This class provides a DispatchProxy dynamic implementation of a virtual interface for an RaltaRix event.  
	/// This class is used instead of the RaltaRixIPCProxy class when the proxy is loaded to service object events.  
	/// This class is different from the base class only in that the passed in interface type is never 
	/// the control interface, rather it is always the interface associated with the event.
	/// The only member variable added is an EventName 
	/// </summary>
	public class RaltaRixIPCEventProxy : RaltaRixIPCProxy
	{
		private string mEventName;

		//-----------------------------------------------------------------------
		public RaltaRixIPCEventProxy()
			: base()
		{
		}

		//----------------------------------------------------------------------
		public String EventName
		{
			get
			{
				return mEventName;
			}
			set
			{
				mEventName = value;
			}
		}

		//-------------------------------------------------------------------------
		public static T CreateProxy<T>(IpcUri uri, IInvokeManagementService invokeService, bool invokeSynchronous, String eventName)
		{						
			// The interface's assembly is added to the resolution service before the proxy exists.
			// The event name is set only after GetTransparentProxy has already registered the
			// proxy with the service.
			Type eventInterfaceType = typeof(T);
		    var eventInterfaceTypeAssembly = eventInterfaceType.Assembly;

			invokeService.InterfaceIdResolutionService.AddAssembly(eventInterfaceTypeAssembly);
			T ret = GetTransparentProxy<T, RaltaRixIPCEventProxy>(eventInterfaceType, uri, invokeService, invokeSynchronous);
			// The cast holds because GetTransparentProxy was told to build a
			// RaltaRixIPCEventProxy.
			RaltaRixIPCEventProxy eventProxy = (RaltaRixIPCEventProxy)(object)ret;
			eventProxy.EventName = eventName;
			return ret;
		}

		//-----------------------------------------------------------------------
		protected override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage methodCallMessage = (IMethodCallMessage)msg;
			MethodBase methodBase = methodCallMessage.MethodBase;


			// GetHashCode, GetType and ToString are answered without a round trip, and GetType
			// gives the event interface type. Any other object method returns a ReturnMessage
			// carrying an exception, which the base Invoke(MethodInfo, object[]) rethrows.
			if(methodBase.DeclaringType == typeof(System.Object))
			{								 
				// Create an imessage that represents the return value of the object methods
				IMessage retMessage;
				switch(methodBase.Name)
				{
					case "GetHashCode":
						retMessage = new ReturnMessage(this.GetHashCode(), null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
						break;
					case "GetType":
						retMessage = new ReturnMessage(UnderlyingType, null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
						break;
					case "ToString":
						retMessage = new ReturnMessage(UnderlyingType.ToString(), null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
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

			// __IpcUri and __EventName are the keys that RemotingHelper.GetUri and GetEventName
			// read back; __Uri only holds placeholder text.
			msg.Properties["__Uri"] = "<invalid URI.  Use __IpcUri instead>";
			msg.Properties["__IpcUri"] = Uri;
			msg.Properties["__ProxyInstance"] = this;

			//set the event name, which should not be null!
			msg.Properties["__EventName"] = mEventName;

			if(DisplayMessageObjectContents)
				RemotingHelper.PrintIMessage(msg, "Invoke IMessage");

			IMessage retVal = null;
			if(Synchronous)
			{
				retVal = InvokeManagement.RaiseEvent((IMethodCallMessage)msg);
			}
			else
			{
				// The queued work discards the RaiseEvent result, and the returned message has a
				// null return value, so an asynchronous caller never sees the outcome.
				System.Threading.ThreadPool.QueueUserWorkItem(state => InvokeManagement.RaiseEvent(methodCallMessage));
				retVal = new ReturnMessage(null, null, 0, methodCallMessage.LogicalCallContext, methodCallMessage);
			}

			return retVal;
		}
	}
}
