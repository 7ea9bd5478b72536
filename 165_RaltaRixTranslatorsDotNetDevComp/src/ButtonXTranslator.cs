/*
 * Lets the virtual broker recognise a DevComponents ButtonX control and name the virtual button
 * interface and adapter type that stand for it. Supports decides the match, and both type-name
 * methods call it first, so an object it rejects gets empty strings instead of type names.
 */
using System;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class ButtonXTranslator : RaltaRix.Translators.DotNet.WindowsForms.BaseControlTranslator, RaltaRix.Virtual.Interfaces.IVirtualButton
    {
        private const string TRANSLATOR = "ButtonXTranslator";
        private const string BUTTONX_CLASS = "DevComponents.DotNetBar.ButtonX";

        #region Constructor
        public ButtonXTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }
        #endregion

        #region IVirtuParent

        public override bool Supports(object o)
        {
            if (o == null) 
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, "ButtonXTranslator.Supports: o is null"); 
                return false; 
            }

            // The runtime full type name must equal BUTTONX_CLASS exactly, so a subclass of
            // ButtonX has a different name and is not supported.
            if (o.GetType().ToString().Equals(BUTTONX_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, string.Format ("{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name));

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region IVirtualTypeInfo

        /// <summary>
        /// Returns an assembly-qualified name, with the type before the comma and the assembly
        /// after it; an empty string means the object did not match.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors VirtualInterfaceTypeName: the adapter type name is returned only when Supports
        /// accepts the object.
        /// </summary>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";
            }
            else
            {
                return string.Empty;
            }
        }

        #endregion


    }
}
