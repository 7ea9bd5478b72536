/*
 * Binds an ExtenderHelper to the one IControl passed to the constructor. Callers can then set up
 * dynamic members and create extenders for that control without passing it on every call.
 */
using System;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;
using Torrovio.Diagnostics;
using RaltaRix.Extensions;
using Torrovio.Shared.Logging;

namespace RaltaRix.Adapters
{
    public class ControlExtenderHelper : ExtenderHelper
    {
        private IControl mControl;

        public ControlExtenderHelper(IControl control) : base(control)
        {
            mControl = control;
        }

        public void InitializeDynamicMembers(Type extenderType)
        {
            base.InitializeDynamicMembers(mControl, extenderType);
        }

        public object CreateExtender(string extenderType)
        {
            // The cast throws InvalidCastException if the base result is neither null nor an
            // IControlExtender.
            return (IControlExtender)base.CreateExtender(mControl, extenderType);
        }
    }
}
