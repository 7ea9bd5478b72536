/*
 * Serves as the abstract base for automation blocks that run work when triggered through their
 * execution fitting. Initialize builds the header execution fitting and the data fittings, and at
 * run time it attaches to the execution tracker and the profiler. DoWork pulls the inputs, calls
 * the subclass's DoCustomWork, and caches the output table in mValuesFromKey under a session or
 * clone-context key. It then pushes values, fires decision links and raises Complete. GetDataValue
 * reads that cache using the same key choice, and session completion evicts entries. Assembly
 * reloads re-resolve the instance type and rebuild the fittings.
 */
using System;
using System.Reflection;
using RaltaRix.Collections;
using System.Xml;
using System.ComponentModel;
using System.Collections;
using RaltaRix;
using RaltaRix.Security;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.Utils;
using System.Linq;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix.Automation.Profiling;
using RaltaRix.Automation.Links;
using RaltaRix.Automation.Debugging;
using RaltaRix.Utils.Extensions;
using System.Reflection.Emit;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation
{
	public abstract class ConnectableWorker : ConnectableHost
	{
		#region Fields
		/// <summary>
		/// Header fitting whose input side is the public DoWork method and whose output side is the
		/// public Complete event; it is created in Initialize, has its ids reset in
		/// PostContainerAdd and is disposed in Dispose.
		/// </summary>
		protected ExecutionFitting mExecutionFitting;
		/// <summary>
		/// When true, DoWork still caches outputs but skips PushValues and the decision-link
		/// lookup, so no decision links fire.
		/// </summary>
		protected bool mPushingDisabled;
		/// <summary>
		/// Set in Initialize when CloneContextId is not Empty; it decides whether cache keys come
		/// from the key container or from the session id.
		/// </summary>
		protected bool mHasContext;
        protected IExecutionTracker mExecutionTracker;

		/// <summary>
		/// Stays null when no profiler service is found; every profiling call in DoWork is then
		/// skipped.
		/// </summary>
		private IAutomationProfiler mAutomationProfiler = null;
        private IAssemblyChangedService mAssemblyChangedService;
        private IInstanceTypeChangedService mInstanceTypeChangedService;
		#endregion

		#region Constructors

		protected ConnectableWorker()
		{
		}

		#endregion

		#region PublicMethods

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public event ExecutionEventHandler Invoking;

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public event ExecutionEventHandler Invoked;

        [MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public event ExecutionEventHandler Complete;
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mExecutionFitting != null)
				{
					mExecutionFitting.Dispose();
					mExecutionFitting = null;
				}

                if (mExecutionTracker != null)
                {
                    mExecutionTracker.SessionCompleted -= mExecutionTracker_SessionCompleted;
                    mExecutionTracker = null;
                }

                if (mAssemblyChangedService != null)
                {
                    mAssemblyChangedService.AssemblyChanged -= mAssemblyChangedService_AssemblyChanged;
                    mAssemblyChangedService = null;
                }

                if (mInstanceTypeChangedService != null)
                {
                    mInstanceTypeChangedService = null;
                }

                // Drops cached outputs for every key, so GetDataValue afterwards behaves as if
                // nothing had run.
                mValuesFromKey.Clear();
			}

			base.Dispose(disposing);
		}
		#endregion

		#region Properties

		#endregion

		#region Protected Properties


        protected IAutomationDebugger Debugger { get; private set; }
        /// <summary>
        /// Maps a cache key to the very Hashtable that DoWork filled for that key; DoWork,
        /// GetDataValue and OnSessionComplete lock on the table itself.
        /// </summary>
        protected Hashtable mValuesFromKey = new Hashtable();
        #endregion

        #region Browsable Properties

        [MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
        [Browsable(false)]
		public ExecutionFitting ExecutionFitting
		{
			get { return mExecutionFitting; }
		}
		#endregion

		#region Protected Properties

		protected bool PushingDisabled
		{
			get { return mPushingDisabled; }
			set { mPushingDisabled = value; }
		}

		#endregion

        #region Private Methods
        /// <summary>
        /// Reacts only when the stored instance type lived in the reloaded assembly, then
        /// re-resolves it in the new assembly, or clears it if the assembly was removed, and
        /// finally refreshes fittings and notifies listeners.
        /// </summary>
        private void mAssemblyChangedService_AssemblyChanged(object sender, AssemblyChangedEventArgs args)
		{
			if (string.IsNullOrWhiteSpace(mInstanceTypeName))
			{
				return;
			}

            // For example "Ns.Foo, MyAsm" yields "Ns.Foo" with assemblyName "MyAsm", and a plain
            // "Ns.Foo" yields itself with assemblyName null.
            string typeName = SplitTypeName(mInstanceTypeName, out string assemblyName);

            var type = args.OldAssembly.GetType(typeName);
			if (type == null)
			{
				return;
			}

            if (args.NewAssembly != null)
            {
                var containingAssembly = args.NewAssembly.Assembly;

                mInstanceType = containingAssembly.GetType(typeName);
                // A stored name that differs from the plain name is assembly-qualified or generic,
                // so it is rebuilt with the new assembly's full name and resolved again; the
                // resolver hands back the in-memory new assembly for its simple name and loads any
                // other assembly normally.
                if (mInstanceType != null && typeName != mInstanceTypeName)
                {

                    string assemblyQualifiedTypeName = ReplaceAssemblyName(mInstanceTypeName, assemblyName, containingAssembly);

                    var assemblyLoader = new Func<AssemblyName, Assembly>(q => q.Name == containingAssembly.GetName().Name ? containingAssembly : Assembly.Load(q));
                    var typeLoader = new Func<Assembly, string, bool, Type>((a, n, i) => a == null ? Type.GetType(n, false, i) : a.GetType(n, false, i));

					var test = Type.GetType(assemblyQualifiedTypeName, assemblyResolver: assemblyLoader, typeResolver: typeLoader);
					if (test != null)
					{
						mInstanceType = test;
					}
				}
				// The stored name becomes FullName, or null when the type was not found in the new
				// assembly.
				mInstanceTypeName = mInstanceType?.FullName;
            }
            else
            {
				mInstanceType = null;
			}

			if (mServiceProvider != null)
			{
				Restore(mServiceProvider);
                // Fittings are rebuilt only when every prototype found a matching member after
                // Restore; the change notification below is sent either way.
                if (!MemberPrototypes.ToList().Any(m => m.MatchingMember ==  null))
				{
				    BuildMemberPrototypes();
					CreateDataFittings();
					FireFittingsChanged();
				}
				mInstanceTypeChangedService.OnInstanceTypeChanged(this.InstanceUniqueId.ToString());
			}
        }

        private void mExecutionTracker_SessionCompleted(object sender, SessionEventArgs args)
        {
            this.OnSessionComplete(args.SessionId);
        }
        #endregion

        #region ProtectedMethods

        /// <summary>
        /// Removes only the entry keyed by the session id itself, so outputs cached under
        /// clone-context keys are not evicted here.
        /// </summary>
        protected virtual void OnSessionComplete(Guid sessionId)
        {
            lock (mValuesFromKey)
            {
                if (mValuesFromKey.ContainsKey(sessionId))
                {
                    mValuesFromKey.Remove(sessionId);
                }
            }
        }

        /// <summary>
        /// Called both before and after the work with the same arguments; if an override answers
        /// differently the two times, a profiling start is left without a stop.
        /// </summary>
        protected virtual bool ShouldProfile(ExecutionEventArgs executionArgs)
        {
            return true;
        }

        #endregion

        protected void FireInvoking(ExecutionEventArgs e)
		{
			if (Invoking != null)
				Invoking(this, e);
		}

		protected void FireInvoked(ExecutionEventArgs e)
		{
			if (Invoked != null)
				Invoked(this, e);
		}

		protected void FireComplete(ExecutionEventArgs e)
		{
			if (Complete != null)
				Complete(this, e);
		}

        #region Design-Time Methods

        /// <summary>
        /// The services are obtained before base.Initialize. In build mode the method returns
        /// before any fitting is built, so mExecutionFitting stays null.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {

            mAssemblyChangedService = serviceProvider.GetService<IAssemblyChangedService>(false);
            if (mAssemblyChangedService != null)
            {
                // This subscription is paired with the unsubscription in Dispose.
                mAssemblyChangedService.AssemblyChanged += mAssemblyChangedService_AssemblyChanged;
            }

			mInstanceTypeChangedService = serviceProvider.GetService<IInstanceTypeChangedService>(true);

			base.Initialize(serviceProvider, initialCreate);

            if (RaltaRix.Design.ComponentSite.InBuildMode(this))
            {
                return;
            }

			Type type = GetType();

			// These lookups reflect on the runtime type, so the fitting binds to the most derived
			// public DoWork and Complete.
			var DoWork = type.GetMethod("DoWork", BindingFlags.Instance | BindingFlags.Public);
			var eventInfo = type.GetEvent("Complete", BindingFlags.Instance | BindingFlags.Public);

			if (MemberInfo != null)
			{
				var contextless = System.Attribute.GetCustomAttribute(MemberInfo, typeof(RaltaRix.Design.ContextlessAttribute), true) as RaltaRix.Design.ContextlessAttribute;
				if (contextless != null)
				{
					this.Contextless = contextless.Contextless;
				}
			}

			// The header fittings are cleared first so that a repeated Initialize does not add a
			// second execution fitting.
			HeaderFittings.Clear();
			var fittingId = (ComponentIdentity)ExtendedProperty.GetValue(this, ExtendedProperty.UniqueId, ComponentIdentity.Empty);
			string fittingName = this.DisplayName;

            mExecutionFitting = new ExecutionFitting(fittingName, fittingId, DoWork, this.UniqueId, eventInfo, serviceProvider);
			if (MemberInfo != null)
			{
				var exeOutputAttrib = System.Attribute.GetCustomAttribute(MemberInfo, typeof(RaltaRix.Design.ExecutionOutputAttribute), true) as RaltaRix.Design.ExecutionOutputAttribute;
				if (exeOutputAttrib != null && !exeOutputAttrib.AllowOutput)
				{
					mExecutionFitting.HideOutPort = true;
				}
			}
			this.HeaderFittings.Add(mExecutionFitting);

			// The execution fitting is added before the extra header fittings and the data
			// fittings, so it is always the first header fitting.
			CreateExtraHeaderFittings();
			CreateDataFittings();    //     This is abstract and implemented in the concrete ConnectableWorker classes. 

            this.Debugger = serviceProvider.GetService(typeof(IAutomationDebugger)) as IAutomationDebugger;

			mHasContext = this.CloneContextId  !=  ComponentIdentity.Empty;

			// Outside design and build mode the execution tracker is mandatory and a missing one
			// throws; the profiler is optional.
			if (!Site.DesignMode)
			{
				if (!(Site is ComponentSite && ((ComponentSite)Site).BuildMode))
				{
					this.mExecutionTracker = Site.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
					if (mExecutionTracker == null)
						throw new ServiceNotAvailableException(typeof(IExecutionTracker));
					mExecutionTracker.SessionCompleted += new SessionEventHandler(mExecutionTracker_SessionCompleted);

					mAutomationProfiler = Site.GetService(typeof(IAutomationProfiler)) as IAutomationProfiler;
				}
			}

        }
        #endregion

		/// <summary>
		/// Works like FireComplete, except that the handlers receive the given sender instead of
		/// this worker.
		/// </summary>
		protected void FireComplete(object sender, ExecutionEventArgs e)
		{
			if (Complete != null)
			{
				Complete(sender, e);
			}
		}

        /// <summary>
        /// Copies only the outputs named by child hosts into mResultByMemberName; a name missing
        /// from outputValues is stored as null.
        /// </summary>
        protected virtual void CacheOutputValues(Hashtable outputValues)
		{
			foreach (string methodFromChildName in this.mChildHostsByMemberName.Keys)
			{
				mResultByMemberName[methodFromChildName] = outputValues[methodFromChildName];
			}
		}

		protected virtual void CreateExtraHeaderFittings()
		{

		}

		/// <summary>
		/// Returns an empty array rather than null when there are no subscribers, so callers can
		/// iterate without a check.
		/// </summary>
		internal Delegate[] GetCompleteEventInvocationList()
		{
			if (Complete != null)
			{
				return Complete.GetInvocationList();
			}
			else
			{
				return new Delegate[0];
			}
		}

		#region Execute

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public virtual void DoWork(object sender, ExecutionEventArgs executionArgs)
		{
			if (Invoking != null)
				Invoking(this, executionArgs);

            this.Fixup(ServiceProvider);

            // An unresolved placeholder aborts here, before profiling starts and before any data
            // is pulled.
            if (IsNonInstantiatedPlaceholder)
            {
                throw new PlaceholderException("Placeholder block must be resolved to continue execution: '" + ComponentName + "'");
            }

            ConnectableHost.CheckAndResolvePlaceholder(this);

            ConnectableHost.ConnectRuntimeLinks(this);

			Hashtable mOut = new Hashtable(), mIn = new Hashtable();

			ICollection<EventLink> decisionLinksToFire = null;

			#region Profiling Start
			// Measures wall-clock time, and the finally block converts the elapsed milliseconds to
			// an int.
			DateTime startExecution = DateTime.Now;
			if (mAutomationProfiler != null && ShouldProfile(executionArgs))
			{
				mAutomationProfiler.StartProfilingBlock(executionArgs.LocalStack);
			}
			#endregion

			try
			{
                var kc = executionArgs.KeyContainer;

				if (!this.Contextless)
				{
					try
					{
                        ConnectableHost.UpdateKeyContainer(this, executionArgs);
					}
					catch (KeyNotFoundException knfe)
					{
						if (!this.ExceptionsHandled)
						{
							throw;
						}
						OnExceptionThrown(executionArgs, knfe);
						return;
					}
				}

                ConnectableHost.VerifyCanDoWork(this);

				mIn = ConnectableHost.PullData(this, executionArgs);

				object mToRun = ConnectableHost.GetWorkingInstance(this, executionArgs);

                #region foreach (string methodFromChildName in mConnectedOutputNames)
                // Pre-seeds every expected output key with null so that DoCustomWork sees a full
                // table. The first loop uses Add on an empty table; the later loops use the
                // indexer or a ContainsKey check, so names shared with earlier loops don't throw.
                foreach (string methodFromChildName in mConnectedOutputNames)
				{
					mOut.Add(methodFromChildName, null);
				}
				#endregion

				#region foreach (string methodFromChildName in mChildHostsByMemberName.Keys)
				foreach (string methodFromChildName in mChildHostsByMemberName.Keys)
				{
					mOut[methodFromChildName] = null;
				}
				#endregion

				#region foreach (string memberName in mDecisionLinksFromMemberName.Keys)
				if (mDecisionLinksFromMemberName != null && mDecisionLinksFromMemberName.Count > 0)
				{
					foreach (string memberName in mDecisionLinksFromMemberName.Keys)
					{
						if (!mOut.ContainsKey(memberName))
						{
							mOut.Add(memberName, null);
						}
					}
				}
				#endregion

				DoCustomWork(mToRun, mIn, mOut, executionArgs);

				this.CacheOutputValues(mOut);

				// This key choice must match GetDataValue, or cached outputs can't be found. For
				// example, without context, session G stores its outputs under G.
				object key;
				if (mHasContext)
				{
					key = kc.GetKeyForContextId(this.CloneContextId);
				}
				else
				{
					key = executionArgs.SessionId;
				}

				lock (mValuesFromKey)
				{
					mValuesFromKey[key] = mOut;
				}

				if (!mPushingDisabled)
				{
                    ConnectableHost.PushValues(this, mOut, executionArgs);

                    decisionLinksToFire = ConnectableHost.GetDecisionLinksToFire(this, executionArgs);
				}

				// mOut is the same object already stored in the cache, so inputs merged here for
				// names that are not outputs also become readable through GetDataValue while a
				// debugger is attached.
				if (this.Debugger != null && this.Debugger.IsAttached)
				{
					#region foreach (string inputMemberName in mIn.Keys)
					foreach (string inputMemberName in mIn.Keys)
					{
						if (!mOut.ContainsKey(inputMemberName))
						{
							mOut[inputMemberName] = mIn[inputMemberName];
						}
					}
					#endregion
				}

				if (!this.Contextless)
				{
					executionArgs.KeyContainer = executionArgs.KeyContainer;
				}

				if (Invoked != null)
					Invoked(this, executionArgs);
			}
			finally
			{
				#region Profiling Stop
				if (mAutomationProfiler != null && ShouldProfile(executionArgs))
				{
					int executionPeriod = Convert.ToInt32(DateTime.Now.Subtract(startExecution).TotalMilliseconds);
					mAutomationProfiler.StopProfilingBlock(executionArgs.LocalStack, executionPeriod);
				}
				#endregion
			}

			// The scheduler is taken and cleared on the args, so that blocks run by the decision
			// links or the Complete handlers below see none.
			ICustomCompleteEvents scheduler = executionArgs.CustomCompleteEvents;
			executionArgs.CustomCompleteEvents = null;

            // Without a scheduler, decision links execute directly, before Complete; with one,
            // they are handed to FireBeforeCompleteEvents instead.
            if (decisionLinksToFire != null && scheduler == null)
            {
                foreach (EventLink decision in decisionLinksToFire)
				{
					decision.Execute(this, executionArgs);
				}
			}

			if (scheduler != null)
			{
				scheduler.FireBeforeCompleteEvents(this, executionArgs, decisionLinksToFire, this);
			}

			// Order is Complete, then the ExceptionHost no-exception path, then the scheduler's
			// after-complete events.
			if (this.Complete != null)
				this.Complete(this, executionArgs);

            ExceptionHost eh = this as ExceptionHost;

            if (eh != null)
            {
                eh.FireNoException(executionArgs);
            }

            if (scheduler != null)
            {
                scheduler.FireAfterCompleteEvents(this, executionArgs);
            }
        }

		#endregion

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
		{
			return GetDataValue(outputName, executionArgs, false);
		}

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
		{
			// The key is derived just as in DoWork. If nothing is cached for it, a worker that
			// RequiresExecution raises KeyNotExecutedException, or returns it for watch
			// evaluation; otherwise it returns null. An unknown outputName also yields null.
			object cacheKey;
			if (mHasContext)
			{
				cacheKey = executionArgs.KeyContainer.GetKeyForContextId(this.CloneContextId);
			}
			else
			{
				cacheKey = executionArgs.SessionId;
			}

			Hashtable cachedValuesByMemberName;
			lock (mValuesFromKey)
				cachedValuesByMemberName = mValuesFromKey[cacheKey] as Hashtable;
			if (cachedValuesByMemberName == null && this.RequiresExecution)
			{
				const string mess = "ConnectableWorker - {0} has not been executed for this key.";
				string message = String.Format(mess, this.InstanceName);
				KeyNotExecutedException knee = new KeyNotExecutedException(message, this.CloneContextId, cacheKey);

				if (watchEvaluation)
				{
					return knee;
				}
				else
				{
					throw knee;
				}
			}
			else if (cachedValuesByMemberName == null)
			{
				return null;
			}

			return cachedValuesByMemberName[outputName];
		}

		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public override void SetDataValue(string paramName, object value, ExecutionEventArgs executionArgs)
		{
			// Writing into a worker that must execute is rejected; otherwise the call is accepted
			// and does nothing.
			if (this.RequiresExecution)
			{
				throw new InvalidOperationException("SetDataValue cannot be called on ConnectableWorker that RequiresExecution.");
			}
		}

        [MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
        public override void ReplaceMemberInfos(MemberInfo[] memberInfos)
        {
            // The data fittings are rebuilt after base replaces the members; the execution
            // fitting's name is refreshed only when at least one member was supplied.
            base.ReplaceMemberInfos(memberInfos);            
            CreateDataFittings();

			if (memberInfos.Length > 0)
			{
				ExecutionFitting.DisplayName = this.DisplayName;
			}

			FireFittingsChanged();
		}

		public override void PostContainerAdd()
		{
			//	The ExecutionFitting.InComponentId isn't set through the designer and so we must ensure it is the same as the owner after being placed on a canvas.
			if (mExecutionFitting != null)
			{
				mExecutionFitting.InComponentId = UniqueId;
				mExecutionFitting.OutComponentId = UniqueId;
			}
		}

		/// <summary>
		/// Acquires the runtime services when Initialize did not, for example in design mode. The
		/// null checks make repeated calls subscribe to SessionCompleted only once.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.FrameworkContractual)]
		public virtual void PrimeToRun()
		{
			//	1.	For the hosting environment, we require an IExecutionTracker
			if (mExecutionTracker == null)
			{
				this.mExecutionTracker = Site.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
				if (mExecutionTracker == null)
					throw new ServiceNotAvailableException(typeof(IExecutionTracker));
				mExecutionTracker.SessionCompleted += new SessionEventHandler(mExecutionTracker_SessionCompleted);
			}

			if (mAutomationProfiler == null)
			{
				mAutomationProfiler = Site.GetService(typeof(IAutomationProfiler)) as IAutomationProfiler;
			}
		}

        protected abstract void DoCustomWork(Object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e);
        protected abstract void  CreateDataFittings();

        #region Private Functions
        /// <summary>
        /// Plain text replacement of every occurrence, so "Ns.Foo, MyAsm" becomes "Ns.Foo, "
        /// followed by the new assembly's full name.
        /// </summary>
        private string ReplaceAssemblyName(string fullTypeName, string oldAssemblyName, Assembly containingAssembly)
        {
            string assemblyQualifiedTypeName = fullTypeName.Replace(oldAssemblyName, containingAssembly.FullName);
            return assemblyQualifiedTypeName;
        }

        private string SplitTypeName(string fullTypeName, out string assemblyName)
        {
            assemblyName = null;

			// For a generic name such as "List`1[[Ns.Foo, MyAsm]]", only the text between the
			// first "[[" and the next "]]" is kept, giving "Ns.Foo, MyAsm".
			int nestedMetadataIndex = fullTypeName.IndexOf("[[");
			if (nestedMetadataIndex != -1)
			{
				fullTypeName = fullTypeName.Substring(nestedMetadataIndex + 2, fullTypeName.Length - nestedMetadataIndex - 2);
				nestedMetadataIndex = fullTypeName.IndexOf("]]");
				if (nestedMetadataIndex != -1)
				{
					fullTypeName = fullTypeName.Substring(0, nestedMetadataIndex);
				}
			}

            int assemblyQualifiedPos = fullTypeName.IndexOf(',');
            if (assemblyQualifiedPos == -1)
            {
                return fullTypeName;
            }

            string typeName = fullTypeName.Substring(0, assemblyQualifiedPos);
            assemblyName = fullTypeName.Substring(assemblyQualifiedPos + 1).Trim();
            return typeName;
        }
		#endregion
	}
}
