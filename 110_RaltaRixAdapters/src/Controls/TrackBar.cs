using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using System.ComponentModel;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// An adapter control that corresponds to Windows trackbar controls on which it is based.
	/// </summary>
	[ ToolboxBitmap(typeof(System.Windows.Forms.TrackBar)), DesignerCategory("Code"), ToolboxItem(false) ]
    public class TrackBar : Control
    {
		/// <summary>Represents the Value Changed object.</summary>
        [EventName("ValueChanged")]
		protected static readonly object ValueChangedEvent = new object();

		/// <summary>Represents the Slider Released object.</summary>
		[EventName("SliderReleased")]
		protected static readonly object SliderReleasedEvent = new object();

		/// <summary>
		/// Gets the lower end of the slider range of the trackbar control.
		/// </summary>
		/// <value>The bottom of the slider range.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual int Minimum
		{
			get
			{
				var trackBarTarget = VerifyTrackBarTarget();
				return trackBarTarget.Minimum;
			}
		}

		/// <summary>
		/// Gets the upper end of the slider range of the trackbar control.
		/// </summary>
		/// <value>The top of the slider range.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
		public virtual int Maximum
		{
			get
			{
				var trackBarTarget = VerifyTrackBarTarget();
				return trackBarTarget.Maximum;
			}
		}

		/// <summary>
		/// Gets or sets the value of the slider on the trackbar control.
		/// </summary>
		/// <value>The value of the slider.</value>
        [ Sensitive, Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Basic) ]
		public int Value
		{
			get
			{
				var trackBarTarget = VerifyTrackBarTarget();
				// Reads the integer form of the target value. Minimum and Maximum are not checked
				// here.
				return trackBarTarget.ValueAsInt;
			}
			set
			{
				var trackBarTarget = VerifyTrackBarTarget();
				// The value is passed to the target as given, with no clamping to Minimum or
				// Maximum in this class.
				trackBarTarget.ValueAsInt = value;
			}
		}
		
		/// <summary>
		/// Gets the <see cref="ITrackBarTarget"/> on which this adapter is based.
		/// </summary>
		/// <value>The <see cref="ITrackBarTarget"/> on which this adapter is based.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Developer) ]
		protected virtual ITrackBarTarget TrackBarTarget => Target as ITrackBarTarget;

		/// <summary>
		/// Verifies that the target is not null and implements the ITrackBarTarget interface.
		/// </summary>
		/// <returns>The target as an <see cref="ITrackBarTarget"/>.</returns>
		[ MemberVisibility(MemberVisibilityLevel.Developer) ]
		protected virtual ITrackBarTarget VerifyTrackBarTarget()
		{
			return VerifyTarget() as ITrackBarTarget;
		}

		/// <summary>
		/// Gets the type of the allowed interface.
		/// </summary>
		/// <returns><see cref="ITrackBarTarget"/>.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(ITrackBarTarget);
		}

		/// <summary>
		/// Registers ValueChanged and SliderReleased delegates handlers if a ValueChanged and SliderReleased
		/// has been registered on the matched adapter control.
		/// </summary>
		protected override void RegisterEvents()
		{
			// Base registration runs first. Target events are then hooked only when the adapter
			// has subscribers for them.
			base.RegisterEvents();
			var eventHandlerList = Events;

			// Without a ValueChanged subscriber, target value changes are not hooked here.
			if (eventHandlerList[ValueChangedEvent] != null)
				TrackBarTarget.ValueChanged += OnValueChanged;

			if (eventHandlerList[SliderReleasedEvent] != null)
				TrackBarTarget.SliderReleased += OnSliderReleased;
		}

		/// <summary>
		/// Unregisters matched target event delegate handlers if registered.
		/// </summary>
		protected override void UnregisterEvents()
		{
			// Here base unregistration runs first, the opposite order to TextBoxBase.
			base.UnregisterEvents();
			var eventHandlerList = Events;

			// Unhooks only when subscribers are listed, matching the condition under which
			// RegisterEvents hooked the target.
			if (eventHandlerList[ValueChangedEvent] != null)
                TrackBarTarget.ValueChanged -= OnValueChanged;
                
			if (eventHandlerList[SliderReleasedEvent] != null)
                TrackBarTarget.SliderReleased -= OnSliderReleased;
		}

        /// <summary>
        /// An event delegate to handle ValueChanged events from the trackbar target.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnValueChanged(object sender, EventArgs e)
        {
            // Both trackbar events are raised asynchronously.
            FireEventAsynchronously(ValueChangedEvent, e);
        }

        /// <summary>
        /// An event delegate to handle SliderRelease events from the trackbar target.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnSliderReleased(object sender, EventArgs e)
        {
            FireEventAsynchronously(SliderReleasedEvent, e);
        }
	
        /// <summary>
        /// Occurs when the Value of a trackbar control changes.
        /// </summary>
        [ ExpeditorPropertyDefinition("ValueChange", ValueSource.Property, "Value", ValueSetTechnique.Property, "Value") ]
        public event EventHandler ValueChanged
        {
            // The lambda reads TrackBarTarget when AddEventHandler invokes it, not when the
            // subscription is made. When it runs is decided by AddEventHandler.
            add => AddEventHandler(ValueChangedEvent, value, () => TrackBarTarget.ValueChanged += OnValueChanged);
            // Mirrors the add accessor. The lambda unhooks the same target handler that the add
            // lambda hooked.
            remove => RemoveEventHandler(ValueChangedEvent, value, () => TrackBarTarget.ValueChanged -= OnValueChanged);
        }

        /// <summary>
        /// Occurs when a drag slider is released.
        /// </summary>
        [ ExpeditorPropertyDefinition("SliderRelease", ValueSource.Property, "Value", ValueSetTechnique.Property, "Value") ]
	    public event EventHandler SliderReleased
        {
            // Same pattern as ValueChanged. The target hook is deferred to a lambda that
            // AddEventHandler may invoke.
            add => AddEventHandler(SliderReleasedEvent, value, () => TrackBarTarget.SliderReleased += OnSliderReleased);
            remove => RemoveEventHandler(SliderReleasedEvent, value, () => TrackBarTarget.SliderReleased -= OnSliderReleased);
        }
    }
}
