/*
 * Subclasses WindowDesigner only to report TextBox as its control type.
 */
namespace RaltaRix.Adapters.CIPCommunicator.Design
{
    using System;
    using RaltaRix.Adapters.Windows.Design;
    using RaltaRix.Adapters.Controls;

    public class CIPCommunicatorDesigner : WindowDesigner
    {
        public override Type GetControlType()
        {
            // A Type object is returned, not an instance.
            return typeof(TextBox);
        }
    }
}
