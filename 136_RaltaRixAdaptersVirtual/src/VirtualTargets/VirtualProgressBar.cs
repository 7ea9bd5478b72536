using System;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// This target represents a ProgressBar virtual object.
    /// <!--IPC:True-->
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.ProgressBar))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualProgressBarDesigner,RaltaRix.Adapters.Virtual.Design",
        "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
    public class VirtualProgressBar : VirtualControl, IProgressBarTarget
    {
        private RaltaRix.Virtual.Interfaces.IVirtualProgressBar mVirtualProgressBar;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualProgressBar = (RaltaRix.Virtual.Interfaces.IVirtualProgressBar)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        public override string Value => ValueAsInt.ToString();

        #region IProgressBarTarget Members

        /// <summary>
        /// Gets the maximum value for progress-bar control.
        /// </summary>
        [Description("Gets the maximum value for progress-bar control.")]
        public int Maximum
        {
            get
            {
                int nMax;
                nMax = mVirtualProgressBar.GetMaximum( ref mObjectId);
                return nMax;
            }
        }

        /// <summary>
        /// Gets the minimum value for progress-bar control
        /// </summary>
        [Description("Gets the minimum value for progress-bar control")]
        public int Minimum
        {
            get
            {
                int nMin;
                nMin = mVirtualProgressBar.GetMinimum( ref mObjectId);
                return nMin;
            }
        }

        /// <summary>
        /// Gets or sets the value assigned to this progress-bar control 
        /// </summary>
        [Description("Gets or sets the value assigned to this progress-bar control")]
        public int ValueAsInt
        {
            get
            {
                int nValue;
                nValue = mVirtualProgressBar.GetValue( ref mObjectId);
                return nValue;
            }
            set
            {
                mVirtualProgressBar.SetValue( ref mObjectId, value);
            }
        }

        #endregion

        #region Event handling
        
        ///<summary>
		/// ValueChanged event on Virtual progress bar.
		///</summary>
		[Description("Occurs when the Value property is changed.")]
		public event EventHandler ValueChanged
		{
			add 
			{
				// if this is a first time subscription to this event, subscribe
				AddEventHandler(ValueChangedEvent, value);
				if (!SubscribedEvents.Contains(ValueChangedEvent))
				{
					mVirtualProgressBar.ValueChanged +=
						new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ValueChangedEventHandler);
					SubscribedEvents.Add(ValueChangedEvent);
				}
			}
			remove 
			{ 
				// Remove the Handler
				RemoveEventHandler(ValueChangedEvent, value);

				// Remove delagate wrapper only if there is no more delegates exists
				if (!IsEventHandlerRegister(ValueChangedEvent) && SubscribedEvents.Contains(ValueChangedEvent))
				{
					if (!mVirtualControlContainer.IsDestroying)
						mVirtualProgressBar.ValueChanged -=
							new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ValueChangedEventHandler);
					SubscribedEvents.Remove(ValueChangedEvent);				
				}
			}
		}
	
		///<summary>
		/// MaximumValueReached event on Virtual progress bar.
		///</summary>
		[Description("Occurs when the MaximumValueReached property is happened.")]
		public event EventHandler MaximumValueReached
		{
			add 
			{
				// if this is a first time subscription to this event, subscribe
				AddEventHandler(MaximumValueReachedEvent, value);
				if (!SubscribedEvents.Contains(MaximumValueReachedEvent))
				{
					mVirtualProgressBar.MaximumValueReached +=
						new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(MaximumValueReachedEventHandler);
					SubscribedEvents.Add(MaximumValueReachedEvent);
				}
			}
			remove 
			{ 
				// Remove the Handler
				RemoveEventHandler(MaximumValueReachedEvent, value);

				// Remove delagate wrapper only if there is no more delegates exists
				if (!IsEventHandlerRegister(MaximumValueReachedEvent) && SubscribedEvents.Contains(MaximumValueReachedEvent))
				{
					if (!mVirtualControlContainer.IsDestroying)
						mVirtualProgressBar.MaximumValueReached -=
							new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(MaximumValueReachedEventHandler);
					SubscribedEvents.Remove(MaximumValueReachedEvent);				
				}
			}
		}

		/// <summary>
		/// Key used to store and retrieve events managed by event handler.
		/// </summary>
		protected static readonly object ValueChangedEvent = new object();
		
		/// <summary>
		/// Key used to store and retrieve events managed by event handler.
		/// </summary>
		protected static readonly object MaximumValueReachedEvent = new object();

           
		/// <summary>
		/// Function mapped to Vx ValueChanged event.
		/// </summary>
		private bool ValueChangedEventHandler()
		{	
			// Fire the event
			FireEvent(ValueChangedEvent, EventArgs.Empty);
			
			// Don't Walk Away - returning false(0), default value, keeps the virtual event propgate. 
			return false;
		}	
		
		/// <summary>
		/// Function mapped to Vx MaximumValueReached event.
		/// </summary>
		private bool MaximumValueReachedEventHandler()
		{	
			// Fire the event
			FireEvent(MaximumValueReachedEvent, EventArgs.Empty);
			
			// Don't Walk Away - returning false(0), default value, keeps the virtual event propgate. 
			return false;
		}	

		#endregion

        
    }
}
