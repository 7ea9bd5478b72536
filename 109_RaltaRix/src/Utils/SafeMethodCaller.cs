/*
 * Runs a MethodDelegate on a new thread and waits at most a timeout for it, reporting the result,
 * the exception or a timeout through out parameters. A MethodPackage carries the delegate, its
 * argument, the result, the exception and an AutoResetEvent. The worker runs InternalCallMethod,
 * which stores the outcome and then sets the event that ManualCall waits on. CallInfo bundles a
 * delegate, argument and timeout, and ApplicationFailure forwards failure messages to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Utils
{
    /// <summary>
    /// This class is used to make a method call on a separate thread with a specified timeout.
    /// The calling thread waits for the method call to return for at most the timeout before continuing execution.
    /// </summary>
    public class SafeMethodCaller
    {
        public delegate void ApplicationFailureDelegate(object sender, MessageEventArgs e);

        public event ApplicationFailureDelegate ApplicationFailure;

        /// <summary>
        /// Set to InternalCallMethod by Initialize.
        /// </summary>
        internal InternalAsyncCallDelegate InternalCall;

        /// <summary>
        /// Created by Initialize, so every constructor must call Initialize before adding calls.
        /// </summary>
        protected List<CallInfo> mCalls;

        public SafeMethodCaller()
        {
            Initialize();
        }
        public SafeMethodCaller(IEnumerable<CallInfo> calls)
        {
            Initialize();
            mCalls.AddRange(calls);
        }

        public void AddCalls(IEnumerable<CallInfo> calls)
        {
            mCalls.AddRange(calls);
        }

        public void ClearCalls()
        {
            mCalls.Clear();
        }

        /// <summary>
        /// Returns true only when the method finishes within the timeout without throwing. Example:
        /// with a timeout of 1000 ms and a method that throws after 200 ms, it returns false,
        /// timedOut is false and exception is set. On a timeout, result and exception stay null.
        /// The timeout follows WaitHandle.WaitOne, so -1 waits forever.
        /// </summary>
        public bool ManualCall(MethodDelegate methodDelegate, object infoObject, int timeout, out object result, out bool timedOut, out Exception exception)
        {
            result = null;
            exception = null;
            bool retBool;
            var methodPackage = new MethodPackage(methodDelegate, infoObject);
            var thread = new Thread(methodPackage.StartCall);
            thread.Start();
            timedOut = !methodPackage.CompletedEvent.WaitOne(timeout, false);

            if (timedOut)
            {
                retBool = false;
                try
                {
                    if (thread.IsAlive)
                    {
                        // Interrupt takes effect only when the worker blocks in a wait, sleep or
                        // join. A thread that is busy computing keeps running after Join(timeout)
                        // gives up.
                        thread.Interrupt();
                        thread.Join(timeout);
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
            else if (methodPackage.Exception != null)
            {
                retBool = false;
                exception = methodPackage.Exception;
            }
            else
            {
                result = methodPackage.Result;
                retBool = true;
            }

            return retBool;
        }

        protected void Initialize()
        {
            InternalCall = InternalCallMethod;
            mCalls = new List<CallInfo>();
        }

        internal const int ThreadStartTimeout = 5000;

        /// <summary>
        /// Catches every exception so the event is always set. Storing the outcome before Set means
        /// the waiter reads complete values.
        /// </summary>
        internal static void InternalCallMethod(MethodPackage methodPackage)
        {
            try
            {
                methodPackage.Result = methodPackage.CallDelegate.Invoke(methodPackage.InfoObject);
            }
            catch (Exception ex)
            {
                methodPackage.Exception = ex;
            }

            methodPackage.CompletedEvent.Set();
        }

        protected void HaveApplicationFailure(string msg)
        {
            RaiseApplicationFailure(new MessageEventArgs(msg));
        }

        protected void RaiseApplicationFailure(MessageEventArgs e)
        {
			// Invoke the event
            ApplicationFailure?.Invoke(this, e);
        }

        /// <summary>
        /// Formats the delegate's target, a dot, then the method signature. A static method has a
        /// null target, so the text starts with the dot.
        /// </summary>
        protected string GetMethodInfo(MethodDelegate delg)
        {
            return delg.Target + "." + delg.Method;
        }

        /// <summary>
        /// Shared instance created when the type is first initialized.
        /// </summary>
        public static SafeMethodCaller Singleton = new SafeMethodCaller();
    }

    public class MessageEventArgs
    {
        protected string msg;

        public string Msg
        {
            get { return msg; }
        }

        public MessageEventArgs(string msg)
        {
            this.msg = msg;
        }
    }

    /// <summary>
    /// Shared between the calling thread and the worker. The worker writes Result or Exception,
    /// then signals CompletedEvent.
    /// </summary>
    internal class MethodPackage
    {
        internal MethodDelegate mCallDelegate;
        protected object mInfoObject;
        protected bool mHasCriticalError;
        protected Exception mException;
        public Exception Exception
        {
            get { return mException; }
            set { mException = value; }
        }
        protected object mResult;
        /// <summary>
        /// Starts unsignaled, and a single Set releases the one waiter.
        /// </summary>
        private AutoResetEvent mCompletedEvent = new AutoResetEvent(false);

        public MethodDelegate CallDelegate { get { return mCallDelegate; } }

        public object Result { get { return mResult; } set { mResult = value; } }

        /// <summary>
        /// Derived from the stored exception, not from mHasCriticalError.
        /// </summary>
        public bool HasCriticalError { get { return (mException != null); } }

        public object InfoObject { get { return mInfoObject; } }

        public AutoResetEvent CompletedEvent { get { return mCompletedEvent; } }

        public MethodPackage(MethodDelegate methodDelegate, object infoObj)
        {
            mInfoObject = infoObj;
            mHasCriticalError = false;
            mCallDelegate = methodDelegate;
        }

        /// <summary>
        /// Only signals completion, with a signature that fits an AsyncCallback.
        /// </summary>
        public void Callback(IAsyncResult result)
        {
            mCompletedEvent.Set();
        }

        public void StartCall()
        {
            SafeMethodCaller.InternalCallMethod(this);
        }
    }

    /// <summary>
    /// Holds a delegate, its argument and a timeout. All three are fixed at construction and
    /// exposed read-only.
    /// </summary>
    public class CallInfo
    {
        protected MethodDelegate mCallDelg;
        protected int mTimeout;
        protected object mInfoObject;
        public object InfoObject { get { return mInfoObject; } }
        public int Timeout { get { return mTimeout; } }

        public MethodDelegate CallDelg { get { return mCallDelg; } }

        public CallInfo(MethodDelegate methodDelegate, object infoObject, int timeout)
        {
            mCallDelg = methodDelegate;
            mInfoObject = infoObject;
            mTimeout = timeout;
        }
    }
}
