/*
 * Base for loop blocks that always display as StartLoop. StopNow lets loop bodies poll the runtime
 * status so they exit once shutdown begins, and Break lets each subclass stop its own iteration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Services;
using RaltaRix.Reflection;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Controls
{
	[ToolboxBitmap(typeof(ConnectableLoop), "Loop.ico")]
	[Scope(ConnectableScope.Global)]
	[ObjectExplorer(true)]
	[DesignerCategory("Code")]
	[Serializable]
	[ConnectionBlockColor(ConnectionBlockColor.Yellow)]
	[ToolboxItem(true), System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
	[RemoveWithBlock(true)]
	public abstract class ConnectableLoop : ConnectableWorker
	{
		private const string DISPLAY_NAME = "StartLoop";

		protected ConnectableLoop() : base()
		{
      // Set in the constructor as well as returned by the DisplayName override, so the instance
      // name and the displayed name agree.
      SetDisplayName(this, DISPLAY_NAME);
		}

    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
	  public override string DisplayName
    {
      get { return DISPLAY_NAME; }
    }

		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);

			// This is done for langauges whereby the InstanceUniqueId contains symbols.
			// Setting the InstanceUniqueId to UniqueId ensures no symbol. But, due to a
			// limitation of the base class, it's best to wait till after initialization
			// to set it.
			mInstanceUniqueId = UniqueId;

			// An empty name falls back to the stored extended Name property, and stays empty if
			// that is unset.
			if (string.IsNullOrEmpty(ComponentName))
			{
				ComponentName = (string)ExtendedProperty.GetValue(this, ExtendedProperty.Name, string.Empty);
			}
		}

 #region public abstract void Break()
		public abstract void Break();
 #endregion

 #region protected bool StopNow()
		protected bool StopNow()
		{
			// Calling before the status service field is set fails immediately instead of
			// reporting a status.
			if (mRuntimeStatusService == null)
			{
				throw new System.ApplicationException("Not initialized.");
			}

		    RuntimeStatus status = mRuntimeStatusService.GetStatus();
            // Both the Stopping and the Stopped state end the loop, so a loop stops as soon as
            // shutdown is requested.
            if (status == RuntimeStatus.Stopping || status == RuntimeStatus.Stopped)
                return true;

			return false;
		}
 #endregion
	}
}
