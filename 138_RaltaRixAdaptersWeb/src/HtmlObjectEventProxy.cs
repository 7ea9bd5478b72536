/*
 * Routes anonymous COM event callbacks from an HTML object to the framework's event dispatch. An
 * HtmlObjectEventProxy serves as a late-bound callback. Its IReflect implementation reflects over
 * the proxy's own type, except that a call named "[DISPID=0]" runs OnEvent directly. OnEvent drops
 * events once the browser is quitting, builds HtmlElementEventArgs from the current window event
 * on the Process thread, and passes them to the HtmlObject under the proxy's HtmlObjectEventKey.
 * Failures are published, then either traced as ignorable web errors or raised on the Process.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;


namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The HtmlObjectEventKey is a unique key that identifies events related to 
	/// the given <see cref="HtmlObject"/> that are related to interop events and not
	/// joinpoints.  The key houses information about the event source and the event name.
	/// </summary>
	public class HtmlObjectEventKey
	{		
		/// <summary>
		/// The key holds only the event name; this class does not override Equals or GetHashCode,
		/// so two keys compare by reference even when their names match.
		/// </summary>
		private readonly string mEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlObjectEventKey"/> class.
		/// </summary>
		/// <param name="evt">
		/// The name of the HtmlEvent
		/// </param>
		public HtmlObjectEventKey(string evt)
		{
			// The name is stored as given, including null.
			mEvent = evt;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlObjectEventKey"/> class.
		/// </summary>
		/// <param name="evt">
		/// The <see cref="HtmlEvent"/> related to this key.
		/// </param>
		public HtmlObjectEventKey(HtmlEvent evt) : this(evt.ToString())
		{
		}

		/// <summary>
		/// Gets the name of the <see cref="HtmlEvent"/> referenced by this key.
		/// For example, "click" is the name of the "click" event.
		/// </summary>
		public string Event
		{
			get
			{
				return mEvent;
			}
		}
	}

    /// <summary>
    /// An HtmlObjectEventProxy is an event redirector that when a particlar COM event occurs
    /// an associated delegate is redispatched.
    /// </summary>
    public class HtmlObjectEventProxy : System.Reflection.IReflect
	{
		/// <summary>
		/// A delegate that is used to create arguments for firing the event.
		/// </summary>
		/// <returns>
		/// Initialized <see cref="HtmlElementEventArgs"/> instance.
		/// </returns>
		private delegate HtmlElementEventArgs CreateHtmlElementEventArgsDelegate();

        /// <summary>
        /// Wraps the underlying count of how many subscribers are wired to this object
        /// </summary>
        protected int mCount;

        /// <summary>
        /// The key used to identify this proxy
        /// </summary>
        protected HtmlObjectEventKey mKey;

        /// <summary>
        /// The html object to be reflected/fired when an event takes place
        /// </summary>
        protected HtmlObject mObject;

        /// <summary>
        /// The reflective target used to retrieve MemberInfos for this object
        /// </summary>
        protected IReflect mReflect;

        /// <summary>
        /// Initializes a new instance of the HtmlEventProxy class.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="key"></param>
        public HtmlObjectEventProxy(HtmlObject obj, HtmlObjectEventKey key)
        {
            // The key and object fixed here identify every event this proxy forwards.
            mKey = key;
            mObject = obj;
            // Reflection requests are answered from the proxy's own class, so late-bound callers
            // see only that class's members, such as OnEvent.
            mReflect = typeof(HtmlObjectEventProxy);
        }

        /// <summary>
        /// Zero referencing dispatch hook for anonymouse COM event callback
        /// </summary>
        [DispId(0)] public void OnEvent()
        {
			// Events that arrive after the browser has started quitting are dropped before any
			// arguments are built; a null Browser does not block processing.
			if (mObject.Browser != null && mObject.Browser.IsQuitting == true)
			{
				return; //browser is out of scope, we can't process an event in this state
			}
			try 
			{
				// The arguments are disposed right after dispatch, so handlers cannot rely on them
				// after FireEvent returns.
				using (HtmlElementEventArgs eventArgs = CreateHtmlElementEventArgs())
				{
					FireEvent(eventArgs);	
				}
			} 
			catch (Exception exception) 
			{
				// Every failure is published first. Ignorable web exceptions are then only traced,
				// while others are traced as errors and raised through the Process instead of
				// propagating to the COM caller from here.
				Diagnostic.PublishException(exception, null);
				if (WebAdapter.IsIgnorableWebException(exception)) 
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, mObject.Adapter, null, String.Format("{0} : {1} occurred while processing HTML event, Event:'{2}' - Ignoring this error", mObject.Document, exception.GetType().Name, mKey));
					Diagnostic.TraceVerbose(TraceCategory.WEB, mObject.Adapter, null, exception.ToString());
				} else
				{
					Diagnostic.TraceError(TraceCategory.WEB, mObject.Adapter, null, String.Format("{0} : {1} occurred while processing HTML event, Event:'{2}'", mObject.Document, exception.GetType().Name, mKey));					
					mObject.Process.RaiseException(exception);
				}
			}
        }

		/// <summary>
		/// Called to fire the object event using the HtmlEventArgs.
		/// </summary>
		/// <param name="htmlElementEventArgs"></param>
		protected virtual void FireEvent(HtmlElementEventArgs htmlElementEventArgs)
		{
			// Overridable dispatch point; the base version hands the arguments to the HtmlObject
			// together with this proxy's key.
			mObject.FireEvent(mKey, htmlElementEventArgs);
		}

		/// <summary>
		/// Creates <see cref="HtmlElementEventArgs"/> to be used when this <see cref="HtmlObjectEventProxy"/>s event is fired.
		/// It retrieves the current event object from the window of the event source.
		/// </summary>
		/// <returns>
		/// An <see cref="HtmlElementEventArgs"/> based on the HtmlObjectEventProxy source and the event context
		/// </returns>
		protected HtmlElementEventArgs CreateHtmlElementEventArgs()
		{
			// The event object is read on the Process thread. From an MTA thread, or any thread
			// that needs an invoke, the method re-enters itself there through Invoke and returns
			// that call's result.
			if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA || mObject.Process.InvokeRequired)
			{
				Diagnostic.TraceInfo(TraceCategory.WEB, "Invoke Required for current thread for CreateHtmlElmentEventArgs");
				CreateHtmlElementEventArgsDelegate htmlElementEventArgsDelegate = new CreateHtmlElementEventArgsDelegate(CreateHtmlElementEventArgs);
				return (HtmlElementEventArgs) mObject.Process.Invoke(htmlElementEventArgsDelegate, null);
			}						
			// A window source reads its own current event; any other object reads the event of its
			// document's window.
			HtmlWindow window = mObject is HtmlWindow ? (HtmlWindow) mObject : mObject.Document.Window;
			return new HtmlElementEventArgs(mObject.Adapter, mObject.Document, window.NativeWindow2.@event);
		}

        #region IReflect Members
        /* =========================================================================================
		 * IReflect Members
		 * =========================================================================================*/

        PropertyInfo IReflect.GetProperty ( string name , BindingFlags bindingAttr , Binder binder , Type returnType , Type [] types , ParameterModifier [] modifiers ) 
        {
            // All IReflect lookups delegate to mReflect, which is the proxy's own Type, so they
            // describe this class's members.
            return mReflect.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        PropertyInfo IReflect.GetProperty ( string name , BindingFlags bindingAttr ) 
        {
            return mReflect.GetProperty (name, bindingAttr);
        }

        FieldInfo [] IReflect.GetFields ( BindingFlags bindingAttr ) 
        {
            return mReflect.GetFields (bindingAttr);
        }

        FieldInfo IReflect.GetField ( string name , BindingFlags bindingAttr ) 
        {
            return mReflect.GetField (name, bindingAttr);
        }

        MemberInfo [] IReflect.GetMembers ( BindingFlags bindingAttr ) 
        {
            return mReflect.GetMembers (bindingAttr);
        }

        object IReflect.InvokeMember ( string name , BindingFlags invokeAttr , Binder binder , object target , object [] args , ParameterModifier [] modifiers , CultureInfo culture , string [] namedParameters ) 
        {
			// Late-bound calls for dispatch id 0 arrive under this name and go straight to
			// OnEvent, which returns null; every other name is invoked against the proxy's own
			// type.
			if (name == "[DISPID=0]")
			{
				OnEvent();
				return null;				
			}
			return mReflect.InvokeMember(name, invokeAttr, binder, target, args, modifiers, culture, namedParameters);
        }

        PropertyInfo [] IReflect.GetProperties ( BindingFlags bindingAttr ) 
        {
            return mReflect.GetProperties (bindingAttr);
        }

        MethodInfo IReflect.GetMethod ( string name , BindingFlags bindingAttr ) 
        {
            return mReflect.GetMethod(name, bindingAttr);
        }

        MethodInfo IReflect.GetMethod ( string name , BindingFlags bindingAttr , Binder binder , Type [] types , ParameterModifier [] modifiers ) 
        {
            return mReflect.GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        MethodInfo [] IReflect.GetMethods ( BindingFlags bindingAttr ) 
        {
            return mReflect.GetMethods(bindingAttr);
        }

        MemberInfo [] IReflect.GetMember ( string name , BindingFlags bindingAttr ) 
        {
            return mReflect.GetMember(name, bindingAttr);
        }

        Type IReflect.UnderlyingSystemType 
        {
            get { return mReflect.UnderlyingSystemType; }
        }
        #endregion

        #region Properties
        
		/// <summary>
		/// Gets the number of subscribers currently mapped to this proxy, which is a count of
		/// how many times the invoker has been invoked.  The proxy counts a specific domain and object,
		/// not specific delegates as multiple calls to Invoke would occur only once if multicast was used.
		/// </summary>
        public int Count 
        {
            // Plain storage; nothing in this class changes the count, so whoever shares the proxy
            // keeps it current through the setter.
            get { return mCount; }
            set { mCount = value; }
        }
        
		/// <summary>
		/// Gets the key related to this HtmlObjectEventProxy.  This key references the event source
		/// and the event name/id.
		/// </summary>
		public HtmlObjectEventKey Key 
        {
            get { return mKey; }
        }
        #endregion
    }
}
