/*
 * Designs the MauiForm tag by inheriting all container-window designer behaviour and overriding
 * only the control type it reports.
 */
using System;
using System.Xml.Serialization;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.QuickBooks.Design
{
    /// <summary>
    /// Designer for the MauiForm tag
    /// </summary>
    public class MauiFormDesigner : VirtualControlContainerWindowDesigner
    {
        /// <summary>
        /// Gets the type of the control.
        /// </summary>
        /// <returns></returns>
        public override Type GetControlType()
        {
            // The form is reported as the adapters' GroupBox control type, named in full here.
            return typeof(RaltaRix.Adapters.Controls.GroupBox);
        }

    }


}
