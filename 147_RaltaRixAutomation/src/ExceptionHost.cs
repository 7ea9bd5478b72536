using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.TypeManagement;
using System.Linq;
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Provides a common interface for all catch host implementations.
    /// </summary>
	[Fixup(FixupMode.BeforeStart)]
	[ToolboxItem(true)]
    [ToolboxItemName("IfException")]
	[ToolboxBitmap(typeof(ExceptionHost), "Catch.ico")]
	[ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.IfExceptionBlock", "RaltaRix.Automation.Design")]
	[ConnectableDesignInfo("RaltaRix.Automation.Design.CatchHostDesignInfo", "RaltaRix.Automation.Design")]
    [Scope(ConnectableScope.Local, true, false)]
    [MemberRemovedBehavior(false)]
    public class ExceptionHost: CatchHost
	{
		const string NO_EXCEPTION_DISPLAY_NAME = "No Exceptions";
        ExecutionEventArgs mInitialArgs;
		bool mHandledException;
        bool mFiredComplete;

		public ExceptionHost()
		{
		}

		/// <summary>
		/// Gets a value indicating whether this instance has handled an exception.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has handled an exception; otherwise, <c>false</c>.
		/// </value>
		[Browsable(false), MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public bool HandledException
		{
			get
			{
				return mHandledException;
			}
		}

		/// <summary>
		/// Overrides <see cref="ConnectableHost.DisplayName"/>
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override string DisplayName
		{
			get
			{
				return "Try";
			}
		}

		/// <summary>
		/// Overrides <see cref="ConnectableHost.InstanceName"/>
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override string InstanceName
		{
			get
			{
				return "IfException";
			}
		}

		/// <summary>
		/// Overrides <see cref="CatchHost.Mode"/>
		/// </summary>
		[DefaultValue(ExecutionMode.Abort)]
		[Browsable(false)]
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override ExecutionMode Mode
		{
			get
			{
				return ExecutionMode.Continue;
			}
		}

		/// <summary>
		/// This event is fired when there are no exceptions raised in all of the children.
		/// </summary>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public event ExecutionEventHandler NoExceptions;

		/// <summary>
		/// Overrides <see cref="CatchHost.CreateDataFittings"/>
		/// </summary>
		protected override void CreateDataFittings()
		{
            var noExcepEvent = typeof(ExceptionHost).GetEvent("NoExceptions");
            var ff = new ExecutionFitting(NO_EXCEPTION_DISPLAY_NAME, null, null, this.UniqueId, noExcepEvent, this.Site);
            BodyFittings.Add(ff);

			base.CreateDataFittings();
		}

		/// <summary>
		/// Overrides <see cref="CatchHost.DoCustomWork"/>
		/// </summary>
		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			mInitialArgs = e;
			mHandledException = false;
			e.AddExceptionHost(this.UniqueId);
		}

		/// <summary>
		/// Overrides <see cref="ConnectableHost.mAutomator_LinkAdded"/>
		/// </summary>
		protected override void mAutomator_LinkAdded(object sender, LinkEventArgs e)
		{
		}

		/// <summary>
		/// Overrides <see cref="ConnectableHost.mAutomator_LinkRemoved"/>
		/// </summary>
		protected override void mAutomator_LinkRemoved(object sender, LinkEventArgs e)
		{
		}

		/// <summary>
		/// Overrides <see cref="CatchHost.AddExceptionEventFitting"/>
		/// </summary>
		protected override void AddExceptionEventFitting(PropertyInfo propInfo, EventInfo eventInfo, bool deletable)
		{
			if (eventInfo.Name.Equals(FIRST_EXCEPTION_EVENT_NAME, StringComparison.OrdinalIgnoreCase))
			{
                var ff2 = new ExecutionFitting("Exception", this.UniqueId, null, this.UniqueId, eventInfo, this.Site);
		        BodyFittings.InsertBefore(ff2, mExceptionDataFitting);
			}
			else
			{
				base.AddExceptionEventFitting(propInfo, eventInfo, deletable);
			}
		}

        /// <summary>
        /// Aborts executions within the immediate <c>CatchHost</c> block.
        /// </summary>
		[ExecutionOutput(false), MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override void Abort()
		{
		}

		/// <summary>
		/// Overrides <see cref="CatchHost.Retry"/>
		/// </summary>
		[ExecutionOutput(false), MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override void Retry()
		{
		}

		/// <summary>
		/// Overrides <see cref="CatchHost.Continue"/>
		/// </summary>
		[ExecutionOutput(false), MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public override void Continue()
		{
		}

        /// <summary>
        /// Fires the no exception event if there have been no exceptions recorded in the initiating execution arguments.
        /// </summary>
        /// <param name="args">The args.</param>
		public void FireNoException(ExecutionEventArgs args)
		{
            //We need to lock this because there is the chance that several top level executions
            //are using the same flow and this method can be hit multiple times (all of which result in firing NoException event).
            lock (this)
            {
                if (!mFiredComplete && args != null && (args.ExceptionHostStack.Count > 0) && args.ExceptionHostStack.Contains(UniqueId) && !HandledException)
                {
                    args.RemoveExceptionHost(UniqueId);

                    ConnectRuntimeLinks(this);

                    if (OutputLinks.Count > 0)
                    {
                        foreach (BaseLink link in OutputLinks)
                        {
                            if (link.RuntimeLink.SourcePortInfo.MemberName.EqualsIgnoreCase("NoExceptions"))
                            {
                                try
                                {
                                    mExecutionTracker.RegisterArgs(args);
                                    EventsHelper.Fire(NoExceptions, this, args);
                                }
                                finally
                                {
                                    mExecutionTracker.UnregisterArgs(args);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the exception and invokes the correct exception event if one is found in the block.  This method also persists
        /// the exception and message data to the key for the block.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
		public bool HandleException(Exception exception, ExecutionEventArgs args)
		{
			ConnectRuntimeLinks(this);
			object key;

			if (mHasContext)
			{
				key = args.KeyContainer.GetKeyForContextId(this.CloneContextId);
			}
			else
			{
				key = args.SessionId;
			}

			var val = this.mValuesFromKey[key] as Hashtable;

			if (val == null)
			{
				val = new Hashtable(2);
				this.mValuesFromKey[key] = val;
			}

			Exception ex;

			if (exception is AutomationException || exception is TargetInvocationException)
			{
				ex = exception.InnerException;
			}
			else
			{
				ex = exception;
			}

			mException = ex;

			// Need to lock here so that if more than one exception occurs processing a transaction this work isn't
			// repeated or interfered with by another thread.
			lock (this)
			{
				EventTrigger trigger = null;
				EventTrigger firstExceptionTrigger = null;

                foreach (string outputName in mPropValueFromPropName.Keys)
				{
					if (outputName.Equals(FIRST_EXCEPTION_EVENT_NAME, StringComparison.OrdinalIgnoreCase))
					{
						firstExceptionTrigger = mTriggerFromOutputName[outputName] as EventTrigger;
						continue;
					}

					ExceptionTypeInfo typeInfo = (ExceptionTypeInfo)mPropValueFromPropName[outputName];
					
					if ((typeInfo.ExceptionType == ex.GetType()) && (typeInfo.ExceptionType != typeof(Exception)))
					{
						trigger = mTriggerFromOutputName[outputName] as EventTrigger;
						break;
					}
				}

				trigger = trigger ?? firstExceptionTrigger;

				if (trigger == null)
				{
					return false;
				}

				args.RemoveExceptionHost(UniqueId);
				mHandledException = true;
				val["Exception"] = ex;
				val["Message"] = ex.Message;

				trigger.Fire(args);

				return true;
			}
		}
	}
}
