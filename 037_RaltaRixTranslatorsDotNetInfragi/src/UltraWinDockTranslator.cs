/*
 * Identifies objects whose type descends from the Infragistics dock control base type and maps
 * them to a virtual panel. Supports makes that decision and traces at verbose level.
 * VirtualInterfaceTypeName and TargetTypeName each call Supports first, so both return their
 * assembly-qualified names only for matching objects and an empty string for anything else.
 */
using System;
using System.Reflection;

using Torrovio.Interop;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class UltraWinDockTranslator : BaseControlTranslator, IVirtualPanel
    {
        #region Fields

        private const string LOG_MESSAGE = "UltraWinDock.{0}: Failed to get {1}";
        /// <summary>
        /// The base type is given by full name as a string and matched against the object's runtime
        /// type by the shared utility.
        /// </summary>
        private const string ULTRA_WINDOCK = "Infragistics.Win.UltraWinDock.DockControlBase";

        #endregion

        #region Constructor

        public UltraWinDockTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion Constructor

        #region Public Methods

        public override bool Supports(object o)
        {
            // Null gives false rather than throwing, so both name methods return an empty string
            // for null.
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinDockTranslator.Supports: o is null", Array.Empty<object>());

                return false;
            }

            Type type = o.GetType();

            // Types that do not match fall through to false without a trace.
            if (global::Translators.DotNet.Common.Utilities.IsSubclassOf(o.GetType(), ULTRA_WINDOCK))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraWinDockTranslator.Supports: {0} in {1}",
                        new Object[]
                        {
                            type,
                            type.Module.Name
                        }
                );

                return true;
            }

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                return "RaltaRix.Virtual.Interfaces.IVirtualPanel,RaltaRix.Virtual.Interfaces";
            }

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // The space after the comma is allowed in assembly-qualified names and does not
                // change the target resolved.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualPanel, RaltaRix.Adapters.Virtual";
            }

            return string.Empty;
        }

        #endregion Public Methods
    }
}
