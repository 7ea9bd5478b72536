/*
 * Groups automators in a scoped design container. Each inherited run-control member (running
 * state, start/stop, lifecycle events) is redeclared only to hide it from the property browser and
 * give it private member visibility, and every override forwards unchanged to the base class. The
 * constructor turns off start/stop by users, while ShouldStartAtRuntime always reports true, so
 * the runtime decides when the set starts. The one public member, FireEvent, sends a named
 * fabricated event through the site's scoped event service, tagged with this component's unique
 * id.
 */
using System;
using System.ComponentModel;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Services;
using RaltaRix.Security;
using RaltaRix.TypeManagement;

using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation
{
	/// <summary>
	/// A scoped container component for a set of automators.
	/// </summary>
    [Designer("RaltaRix.Automation.Design.AutomationSetRootDesigner, Torrovio.Product", typeof(System.ComponentModel.Design.IRootDesigner))]
	
    [DesignTimeVisible(false)]
	[ToolboxItem(false)]
    [Runnable(false)]
    [Importable(false)]

    [ToolboxCategory(ToolboxCategoryFilter.AutomationSet)]
    [DesignComponentInfo(DesignComponentKind.AutomationSet)]

	[PropertyViewer(false)]
	[ScopedContainer]
	public class AutomatorSet : DesignComponent, IFabricatedEventSender
	{
		#region [ctor]
		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		public AutomatorSet()
		{
			// Turned off at construction so the set is not started or stopped like an ordinary
			// component; the setter override below still lets the base value change later.
			IsStartStoppable = false;
		}

        #endregion

        #region [members]

        /// <summary>
        /// This and the following overrides add no behaviour: they only carry Browsable(false) and
        /// private visibility so the inherited member is hidden from designers and scripting.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool IsRunning
        {
            get
            {
                return base.IsRunning;
            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool IsStartStoppable
        {
            get 
            { 
                return base.IsStartStoppable; 
            }
            set
            {
                base.IsStartStoppable = value;
            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool StartOnProjectStart 
        {
            get 
            { 
                return base.StartOnProjectStart; 
            }
            set
            {
                base.StartOnProjectStart = value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool ShouldStartAtRuntime()
        {
            // Unconditional: the answer does not depend on IsStartStoppable or
            // StartOnProjectStart.
            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override void Start()
        {
            base.Start();
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override void Stop()
        {
            base.Stop();
        }

        /// <summary>
        /// Add and remove go straight to the base events, so subscribers join the same handler
        /// lists the base class raises; only visibility differs.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override event EventHandler Started
        {
            add
            {
                base.Started += value;
            }
            remove
            {
                base.Started -= value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override event CancelEventHandler Starting
        {
            add
            {
                base.Starting += value;
            }
            remove
            {
                base.Starting -= value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override event EventHandler Stopped
        {
            add
            {
                base.Stopped += value;
            }
            remove
            {
                base.Stopped -= value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override event CancelEventHandler Stopping
        {
            add
            {
                base.Stopping += value;
            }
            remove
            {
                base.Stopping -= value;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override event EventHandler Terminated
        {
            add
            {
                base.Terminated += value;
            }
            remove
            {
                base.Terminated -= value;
            }
        }

		#endregion

        #region IFabricatedEventSender Members

        /// <summary>
		/// Fires the specified event.
		/// </summary>
		/// <param name="eventName">The event to fire.</param>
        [MemberVisibility(MemberVisibilityLevel.Public)]
		[AllowedExecution(AllowedExecutionType.Application | AllowedExecutionType.AutomationSet)]
		public void FireEvent(FabricatedEvent eventName)
		{
			// Null is rejected before any service lookup, so nothing is raised for it.
			if(eventName == null){ throw new ArgumentNullException("eventName"); }
            // The service is looked up from the site on every call rather than cached on the
            // instance.
            IScopedEventService scopedEvtSvc = Site.GetService<IScopedEventService>(true);
            // The sender is identified by its UniqueId as a string and the event by the fabricated
            // event's name; no event data is passed, only EventArgs.Empty.
            scopedEvtSvc.OnEventFired(this.UniqueId.ToString(), eventName.EventName, EventArgs.Empty);
		}

        #endregion
    }
}
