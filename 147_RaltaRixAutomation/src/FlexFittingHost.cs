/*
 * Abstract base for workers that let users add and remove fittings; subclasses supply AddFitting
 * and RemoveFittings.
 */
using RaltaRix.Automation;
using System;
using RaltaRix.Design;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
    /// <summary>
    /// Represents an apparatus that enables users to add variable fittings to a control. Often implemented with a FlexFittingDesigner.
    /// </summary>
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.FlexFittingBlock", "RaltaRix.Automation.Design")]
    [RemoveWithBlock(true)]
    [ObjectExplorer(false)]
    public abstract class FlexFittingHost : ConnectableWorker, IFlexFittingHost
    {
		private bool mNameFittingsForInputs;

		[Browsable(false)]
		[DefaultValue(false)]
		[MemberVisibility(MemberVisibilityLevel.AutomationInternal)]
		public virtual bool NameFittingsForInputs
		{
			get { return mNameFittingsForInputs; }
			set { mNameFittingsForInputs = value; }
		}

        public abstract void RemoveFittings(BaseFitting[] fittings);
        public abstract void AddFitting();  

        /// <summary>
        /// After base initialization, the instance id is set to this component's own UniqueId. If
        /// ComponentName is empty, it is filled from the extended Name property, defaulting to an
        /// empty string.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(serviceProvider, initialCreate);
			mInstanceUniqueId = UniqueId;
			if (string.IsNullOrEmpty(ComponentName))
                ComponentName = (string)RaltaRix.Design.ExtendedProperty.GetValue(this, RaltaRix.Design.ExtendedProperty.Name, string.Empty);
        }
    }
}
