/*
 * Designs a virtual date-time picker, reporting DateTimePicker as its control type; everything
 * else comes from VirtualControlDesigner.
 */
using System;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualDateTimePickerDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(DateTimePicker);
        }
    }
}
