/*
 * Exposes a Windows Forms TrackBar through the virtual track-bar interface. Each call resolves the
 * ObjectUri Id through the broker to the live TrackBar and reads or sets its minimum, maximum or
 * value. SubscribeToEvents hooks the control's ValueChanged event, and each change is reported to
 * the broker as a "ValueChanged" virtual event.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Unlike the text-box translator, both getters and the setter throw when the URI does not
    /// resolve to a TrackBar.
    /// </summary>
    public class TrackBarTranslator : BaseControlTranslator, IVirtualTrackBar
    {
        //
        // Constructors
        //
        public TrackBarTranslator(
            CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #region CVirtualControlTranslator overrides
        /// <summary>
        /// Does the translator support the given object
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>true if the translator supports the object, otherwise false</returns>
        public override bool Supports( object o )
        {
            if( o == null )
            {
                return false;
            }
            // The is test also accepts subclasses of TrackBar.
            if( o is TrackBar )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Fully qualified type name of the virtual interface supported by the translator.
        /// This type should implement the IVirtualControl interface.
        /// e.g "RaltaRix.Virtual.Interfaces.IVirtualButton, RaltaRix.Virtual.Interfaces"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string VirtualInterfaceTypeName( object o )
        {
            if( Supports(o) )
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualTrackBar,RaltaRix.Virtual.Interfaces";
            }
            return String.Empty;
        }

        /// <summary>
        /// The Fully qualified type name of the implementation of the virtual interface supported by the translator.
        /// This type should derive from IVirtualControl and also implement the interface returned in VirtualInterfaceTypeName
        /// e.g For the CVirtualButton translator, given IVirtualButton, a typical value would be:
        /// "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual"
        /// </summary>
        /// <param name="o">The object to test with the translator (an instance of System.Object)</param>
        /// <returns>as above</returns>
        public override string TargetTypeName( object o )
        {
            if( Supports(o) )
            {
                // Returned only when Supports passes, paired with the IVirtualTrackBar interface
                // name above.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTrackBar, RaltaRix.Adapters.Virtual";
            }
            return String.Empty;
        }
        #endregion

        #region IVirtualTrackBar interface & property implementations
        public virtual int GetMinimum( ref ObjectUri o )
        {
            // as yields null both when the Id is unknown and when it maps to some other control,
            // and both cases throw below.
            TrackBar trackBar = Broker.GetObjectFromId(o.Id) as TrackBar;
            if( trackBar == null ) throw new ArgumentNullException("o");

            return trackBar.Minimum;
        }

        public virtual int GetMaximum( ref ObjectUri o)
        {
            TrackBar trackBar = Broker.GetObjectFromId(o.Id) as TrackBar;
            if( trackBar == null ) throw new ArgumentNullException("o");

            return trackBar.Maximum;
        }

        public virtual int GetValue( ref ObjectUri o)
        {
            TrackBar trackBar = Broker.GetObjectFromId(o.Id) as TrackBar;
            if( trackBar == null ) throw new ArgumentNullException("o");
            
            // The value always lies between GetMinimum and GetMaximum, since TrackBar enforces
            // that range.
            return trackBar.Value;
        }

        public virtual void SetValue( ref ObjectUri o, int value)
        {
            TrackBar trackBar = Broker.GetObjectFromId(o.Id) as TrackBar;
            if( trackBar == null ) throw new ArgumentNullException("o");
            
            // A value outside Minimum..Maximum makes Windows Forms throw
            // ArgumentOutOfRangeException; a valid change raises ValueChanged, which
            // OnValueChanged reports.
            trackBar.Value = value;
        }

        /// <summary>
        /// Handlers added through this event are not stored; value changes reach the broker through
        /// OnValueChanged instead.
        /// </summary>
        public virtual event VirtualEventDelegate ValueChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        /// <summary>
        /// As with ValueChanged, adding or removing a handler here has no effect.
        /// </summary>
        public virtual event VirtualEventDelegate SliderReleased
        {
            add
            {
            }
            remove
            {
            }
        }
        #endregion

        //
        // protected virtual functions
        //
        #region Event Handling
        public override void SubscribeToEvents( object o )
        {
            // Base subscription runs first, then the TrackBar-specific event is added for TrackBar
            // objects only.
            base.SubscribeToEvents(o);

            TrackBar control = o as TrackBar;
            if( control != null )
            {
                control.ValueChanged += new EventHandler(OnValueChanged);
            }
        }

        public override void UnSubscribeToEvents( object o )
        {
            base.UnSubscribeToEvents(o);

            TrackBar control = o as TrackBar;
            if( control != null )
            {
                // Removal works with a new delegate because delegates compare equal by target and
                // method, matching the one added in SubscribeToEvents.
                control.ValueChanged -= new EventHandler(OnValueChanged);   
            }
        }

        protected virtual void OnValueChanged( object sender, EventArgs e )
        {
            TrackBar trackBar = sender as TrackBar;
            if( trackBar != null )
            {
                // The control is mapped back to its broker Id so the event is raised against the
                // same object the URIs refer to.
                ThrowEvent( Broker.GetIdFromObject(trackBar), "ValueChanged" );
            }
        }
        #endregion

    }
}
