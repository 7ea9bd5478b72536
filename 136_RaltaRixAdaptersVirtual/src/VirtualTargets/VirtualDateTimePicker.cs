using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// A date time picker of a virtual (translated) control: its value is read and set on the remote
    /// IVirtualDateTimePicker, whose ValueChanged is raised here.
    /// </summary>
    [ToolboxBitmap(typeof(DateTimePicker))]
    [Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualDateTimePickerDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
    public class VirtualDateTimePicker : VirtualControl, IDateTimePickerTarget
    {
        protected static readonly object ValueChangedEvent = new object();

        private IVirtualDateTimePicker mVirtualDateTimePicker;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualDateTimePicker = (IVirtualDateTimePicker)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>
        /// Gets the value as text, in the current culture.
        /// </summary>
        public override string Value
        {
            get { return ValueAsDateTime.ToString(CultureInfo.CurrentCulture); }
        }

        [Description("Gets or sets the date and time of the control.")]
        public DateTime ValueAsDateTime
        {
            get { return mVirtualDateTimePicker.GetValue(ref mObjectId); }
            set { mVirtualDateTimePicker.SetValue(ref mObjectId, value); }
        }

        [Description("Occurs when the Value property is changed.")]
        public event EventHandler ValueChanged
        {
            add
            {
                AddEventHandler(ValueChangedEvent, value);
                if (!SubscribedEvents.Contains(ValueChangedEvent))
                {
                    mVirtualDateTimePicker.ValueChanged += new VirtualEventDelegate(ValueChangedEventHandler);
                    SubscribedEvents.Add(ValueChangedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ValueChangedEvent, value);
                if (!IsEventHandlerRegister(ValueChangedEvent) && SubscribedEvents.Contains(ValueChangedEvent))
                {
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        mVirtualDateTimePicker.ValueChanged -= new VirtualEventDelegate(ValueChangedEventHandler);
                    }
                    SubscribedEvents.Remove(ValueChangedEvent);
                }
            }
        }

        private bool ValueChangedEventHandler()
        {
            FireEvent(ValueChangedEvent, EventArgs.Empty);
            return false;
        }
    }
}
