/*
 * Carries the execution context that flows through linked components: a key container, a local
 * stack that supplies the session id, an optional inner args chaining back toward where execution
 * began, and the initiating event args. Each new args copies its inner args' exception-host stack,
 * first-link-per-thread map and wait timeout. Nested executions therefore inherit that state, but
 * later changes to one copy do not reach the other. Chain lookups walk InnerArgs; metadata belongs
 * to each instance.
 */
using RaltaRix;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Provides information on methods and properties whose executions get routed through an Executionhost.
	/// </summary>
	public class ExecutionEventArgs : EventArgs
	{
		KeyContainer mKeyContainer;
		EventArgs mInitiatingEventArgs;
		BaseStack mLocalStack;
		ExecutionEventArgs mInnerArgs;
		int mThreadId;
        ICustomCompleteEvents mCustomCompleteEvents;
        bool mRethrowExceptions;

        public CatchHost CatchHostAborted { get; set; }
        public DateTime CreateTime { get; private set; }

        /// <summary>
        /// Returns a snapshot copy, so changes made through it do not touch the stack; use
        /// AddExceptionHost and RemoveExceptionHost instead.
        /// </summary>
        public ICollection<ComponentIdentity> ExceptionHostStack
        {
            get { return new List<ComponentIdentity>(mExceptionHostStack); }
        }

        /// <summary>
        /// Maps a managed thread id to the first event link recorded for that thread; each thread
        /// id can be set only once per args.
        /// </summary>
        Dictionary<int, EventLink> mFirstLinkFromThreadId = new Dictionary<int, EventLink>(25);
        List<ComponentIdentity> mExceptionHostStack = new List<ComponentIdentity>();
        Dictionary<string, string> mMetadata = new Dictionary<string, string>();
        /// <summary>
        /// Exposed as ControlWaitTimeout; starts at 30000 unless inherited from the inner args.
        /// </summary>
        int mWaitForCreateTimeout = 30000;

        /// <summary>
        /// Records the creating thread and the local creation time. Copying the inner args' first
        /// links cannot hit the duplicate check, because this dictionary starts empty and the
        /// source keys are unique.
        /// </summary>
        public ExecutionEventArgs(KeyContainer keyContainer, BaseStack localStack, ExecutionEventArgs innerArgs, EventArgs initiatingEventArgs, bool rethrowExceptions, bool stackRoot)
        {
            CreateTime = DateTime.Now;
            mKeyContainer = keyContainer;
            mLocalStack = localStack;
            mInnerArgs = innerArgs;
            mInitiatingEventArgs = initiatingEventArgs;
            mThreadId = Thread.CurrentThread.ManagedThreadId;
            mRethrowExceptions = rethrowExceptions;
            StackRoot = stackRoot;

            if (innerArgs != null)
            {
                mExceptionHostStack = new List<ComponentIdentity>(innerArgs.mExceptionHostStack);

                foreach (var startingLink in innerArgs.mFirstLinkFromThreadId.Keys)
                {
                    SetFirstLinkForThreadId(innerArgs.mFirstLinkFromThreadId[startingLink], startingLink);
                }

                mWaitForCreateTimeout = innerArgs.mWaitForCreateTimeout;
            }
        }

        /// <summary>
		/// Initializes a new instance of the  class.
		/// </summary>
		/// <param name="innerArgs">The inner args.</param>
		/// <param name="keyContainer">The key container.</param>
		/// <param name="localStack">The local stack.</param>
		/// <param name="initiatingEventArgs">The initiating event args.</param>
		public ExecutionEventArgs(KeyContainer keyContainer, BaseStack localStack, ExecutionEventArgs innerArgs, EventArgs initiatingEventArgs) 
            : this(keyContainer, localStack, innerArgs, initiatingEventArgs, false, false)
        {
        }

        public ExecutionEventArgs(KeyContainer keyContainer, BaseStack localStack, ExecutionEventArgs innerArgs) 
            : this(keyContainer, localStack, innerArgs, null)
		{
		}

        /// <summary>
        /// Chains through the four-argument constructor, which passes false for stackRoot, then
        /// overwrites StackRoot with the given value. rethrowExceptions stays false.
        /// </summary>
        public ExecutionEventArgs(KeyContainer keyContainer, BaseStack localStack, ExecutionEventArgs innerArgs, bool stackRoot)
            : this(keyContainer, localStack, innerArgs, null)
        {
            StackRoot = stackRoot;
        }

        public bool StackRoot { get; private set; }

		/// <summary>
		/// <para>Gets the id of the thread on which the method initiated that resulted in the firing of this event was invoked.</para>
		/// <para>This will match the id of the thread on which the code that generated this event was invoked.</para>
		/// </summary>
		/// <value>The id of the managed thread</value>
		public int ThreadId
		{
			get
			{
				return mThreadId;
			}
		}

		public ICustomCompleteEvents CustomCompleteEvents
		{
			get
			{
				return mCustomCompleteEvents;
			}
			set
			{
				mCustomCompleteEvents = value;
			}
		}

		/// <summary>
		/// Gets the local stack.
		/// </summary>
		/// <value>The local stack.</value>
		public BaseStack LocalStack
		{
			get
			{
				return mLocalStack;
			}
		}

		/// <summary>
		/// Gets the session id.
		/// </summary>
		/// <value>The session id.</value>
		public virtual Guid SessionId
		{
			get
			{
				return mLocalStack.SessionId;
			}
		}

		/// <summary>
		/// Gets the inner args.
		/// </summary>
		/// <value>The inner args.</value>
		public ExecutionEventArgs InnerArgs
		{
			get
			{
				return mInnerArgs;
			}
		}

		/// <summary>
		/// Gets or sets the key container.
		/// </summary>
		/// <value>The key container.</value>
		public KeyContainer KeyContainer
		{
			get
			{
				return mKeyContainer;
			}
			set
			{
				mKeyContainer = value;
			}
		}

		/// <summary>
		/// Gets the initiating event args.
		/// </summary>
		/// <value>The initiating event args.</value>
		public EventArgs InitiatingEventArgs
		{
			get
			{
				return mInitiatingEventArgs;
			}
		}

        public int ControlWaitTimeout
        {
            get
            {
                return mWaitForCreateTimeout;
            }
            set
            {
                mWaitForCreateTimeout = value;
            }
        }

        /// <summary>
        /// Null when there is no local stack or no automator, because of the null-conditional
        /// chain.
        /// </summary>
        public IServiceProvider ServiceProvider
        {
            get
            {
                return this.LocalStack?.Automator?.ServiceContainer;
            }
        }

        public bool RethrowExceptions
        {
            get { return this.mRethrowExceptions;  }
        }

        /// <summary>
        /// Returns null instead of throwing when no first link is recorded for the thread.
        /// </summary>
        internal EventLink GetFirstLinkForThreadId(int threadId)
        {
            if (!mFirstLinkFromThreadId.ContainsKey(threadId))
            {
                return null;
            }

            return mFirstLinkFromThreadId[threadId];
        }

        /// <summary>
        /// Follows InnerArgs to the end of the chain and returns this instance when there is no
        /// inner args. GetRootArgs does the same walk as a static method.
        /// </summary>
        public ExecutionEventArgs InnerMostArgs
        {
            get
            {
                ExecutionEventArgs args = this;

                while (args.InnerArgs != null)
                {
                    args = args.InnerArgs;
                }

                return args;
            }
        }
        
        /// <summary>
        /// Starts at this args and walks through InnerArgs, returning the first value found
        /// together with that args' session id. For example, if this args and its inner args both
        /// hold key x, this args' value wins. sessionId stays null when no args in the chain has
        /// the key.
        /// </summary>
        public string GetOuterMostMetadata(string key, out string sessionId)
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("key");

            ExecutionEventArgs args = this;
            sessionId = null;

            while (true)
            {
                if (args.GetMetadata(key) != null)
                {
                    sessionId = args.SessionId.ToString();

                    return args.GetMetadata(key);
                }

                if (args.InnerArgs == null)
                {
                    return null;
                }

                args = args.InnerArgs;
            }
        }

        /// <summary>
        /// args must not be null, because the loop reads InnerArgs before any check.
        /// </summary>
        public static ExecutionEventArgs GetRootArgs(ExecutionEventArgs args)
        {
            var currentArgs = args;

            while (currentArgs.InnerArgs != null)
            {
                currentArgs = currentArgs.InnerArgs;
            }

            return currentArgs;
        }

        /// <summary>
        /// Throws if a link is already recorded for the thread, so the first link for a thread
        /// cannot be replaced.
        /// </summary>
        internal void SetFirstLinkForThreadId(EventLink link, int threadId)
        {
            if (link == null)
                throw new ArgumentNullException("link");

            if (mFirstLinkFromThreadId.ContainsKey(threadId))
            {
                throw new ApplicationException("FirstLink has already been set for threadId in ExecutionEventArgs");
            }

            mFirstLinkFromThreadId.Add(threadId, link);
        }

        public void AddExceptionHost(ComponentIdentity exceptionHostIdentity)
        {
            if (exceptionHostIdentity == null)
                throw new ArgumentNullException("exceptionHostIdentity");

            // Duplicates are allowed. RemoveExceptionHost then removes only the first matching
            // occurrence, as List.Remove does.
            mExceptionHostStack.Add(exceptionHostIdentity);
        }

        public void RemoveExceptionHost(ComponentIdentity exceptionHostIdentity)
        {
            if (exceptionHostIdentity == null)
                throw new ArgumentNullException("exceptionHostIdentity");

            mExceptionHostStack.Remove(exceptionHostIdentity);
        }

        /// <summary>
        /// Returns the host added last; Last throws InvalidOperationException when the stack is
        /// empty.
        /// </summary>
        public ComponentIdentity GetMostRecentExceptionHost()
        {
            return mExceptionHostStack.Last();
        }

        /// <summary>
        /// Checks this args and every inner args, reading each one's local stack.
        /// </summary>
        public bool ContainsSessionId(Guid sessionId)
        {
            for (var args = this; args != null; args = args.InnerArgs)
            {
                if (args.LocalStack.SessionId == sessionId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds or updates metadata for the executing command
        /// </summary>
        /// <param name="key">Metadata key</param>
        /// <param name="value">Metadata value</param>
        public void PushMetadata(string key, string value)
        {
            // Both key and value must be non-blank. An existing key is overwritten, and only this
            // instance's metadata changes.
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("key");

            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException("value");

            if (mMetadata.ContainsKey(key))
                mMetadata[key] = value;
            else
                mMetadata.Add(key, value);
        }

        /// <summary>
        /// Gets metadata value with matching key
        /// </summary>
        /// <param name="key">Metadata key</param>
        /// <returns>Value of specified key, null if not found</returns>
        public string GetMetadata(string key)
        {
            // Reads only this instance's metadata; GetOuterMostMetadata searches the whole chain.
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException("key");

            if (mMetadata.ContainsKey(key))
                return mMetadata[key];
            else
                return null;
        }
	}
}
