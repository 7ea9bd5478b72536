/*
 * Maps a gauge control onto the virtual text box interface, so a gauge's value can be read and
 * written as text. The text is the Value of the first marker on the first scale of the first
 * gauge. It is reached by reading Gauges, Scales and Markers by name and taking index 0 of each
 * through the collection's GetItem method. GetText and SetText both resolve the target through
 * VerifyUltraGauge first, and the length, append and clear operations are built on those two.
 * Problems along the chain are traced as warnings, and exceptions raised inside the chain are
 * traced and swallowed.
 */
namespace RaltaRix.Translators.DotNet.Infragistics {
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using RaltaRix.Translators.DotNet.WindowsForms;
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Remoting;
    using Torrovio.Interop;
    using System;
    using global::Translators.DotNet.Common;
    using System.Reflection;

    public class UltraGaugeTranslator : BaseControlTranslator, IVirtualTextBox {
        #region Constants

        // Logging constants:
        private const string LOG_MESSAGE = "UltraGaugeTranslator.{0}: Failed to {1} {2}";
        /// <summary>
        /// Type name that Supports checks objects against.
        /// </summary>
        private const string ULTRA_GAUGE_TYPE = "Infragistics.Win.UltraWinGauge.UltraGauge";

        #endregion

        public UltraGaugeTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) {
        }

        /// <summary>
        /// Accepts an object only when Utilities.IsSubclassOf matches its runtime type against
        /// ULTRA_GAUGE_TYPE. A null object is rejected after a verbose trace.
        /// </summary>
        public override bool Supports(object o) {
            if (o == null) {
                ScoutInterop.Trace(
                   TraceSource.Framework,
                   TraceLevel.Verbose,
                   "UltraGaugeTranslator.Supports: object o is null");

                return false;
            }

            Type type = o.GetType();
            if (Utilities.IsSubclassOf(type, ULTRA_GAUGE_TYPE)) {
                ScoutInterop.Trace(TraceSource.Framework,
                        TraceLevel.Verbose,
                        "UltraGaugeTranslator.Supports: {0} in {1}",
                        type, type.Module.Name);
                return true;
            }
            return false;
        }

        // The type name of the virtual interface implemented by this translator:
        public override string VirtualInterfaceTypeName(object o) {
            // Pairing the gauge with IVirtualTextBox lets text-based callers drive its marker
            // value. Unsupported objects get string.Empty.
            return (Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces" : string.Empty);
        }

        // The type name of the virtual target implementing the virtual interface:
        public override string TargetTypeName(object o) {
            return (Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual" : string.Empty);
        }

        #region IVirtualTextBox Implementation

        /// <summary>
        /// The password, max-length and read-only members all throw NotSupportedException. Only the
        /// members built on the text work for a gauge.
        /// </summary>
        public virtual bool GetIsPassword(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetIsPassword(ref ObjectUri o, bool value)
        {
            throw new NotSupportedException();
        }

        public virtual char GetPasswordChar(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetPasswordChar(ref ObjectUri o, char value)
        {
            throw new NotSupportedException();
        }

        public virtual int GetMaxLength(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetMaxLength(ref ObjectUri o, int value)
        {
            throw new NotSupportedException();
        }

        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        public virtual void SetReadOnly(ref ObjectUri o, bool value)
        {
            throw new NotSupportedException();
        }

        public virtual int GetTextLength(ref ObjectUri o)
        {
            // Gives the length of the marker value as text. A value formatted as "42.5" gives 4.
            // Because GetText returns string.Empty on any failure, a failed read gives 0 instead
            // of an exception.
            return GetText(ref o).Length;
        }

        public virtual void AppendText(ref ObjectUri o, string text)
        {
            // Reads and then writes, so it does two broker lookups and two walks down the gauge
            // chain. The joining is done on the text, not on numbers: "4" plus "2" writes "42",
            // not 6.
            SetText(ref o, GetText(ref o) + text);
        }

        public virtual void Clear(ref ObjectUri o)
        {
            // Writes string.Empty as the marker value through SetText, so a refused write is only
            // logged.
            SetText(ref o, string.Empty);
        }

        #endregion

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <param name="o">The target object.</param>
        /// <returns>The text.</returns>
        public override string GetText(ref RaltaRix.Virtual.Interfaces.ObjectUri o) {
            // The whole chain, broker lookup included, runs inside the try, so even an Id that
            // resolves to nothing ends in string.Empty instead of an exception.
            try {
                object control = this.VerifyUltraGauge(o, "GetText");

                // Get the Gauges collection.
                object gaugesCollectionObj;
                // Index 0 is used at every level, so only the first gauge, its first scale and
                // that scale's first marker are ever read.
                if (!Utilities.GetProperty(control, null, "Gauges", out gaugesCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "GetText", "get", "'Gauges'");
                }

                // Get the first Gauge.
                object gaugeObj = this.GetItem(gaugesCollectionObj, 0);
                // Get the Scales collection.
                object scalesCollectionObj;
                if (!Utilities.GetProperty(gaugeObj, null, "Scales", out scalesCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "GetText", "get", "'Scales'");
                }

                // Get the first Scale.
                object scaleObj = this.GetItem(scalesCollectionObj, 0);
                // Get the Markers collection.
                object markersCollectionObj;
                if (!Utilities.GetProperty(scaleObj, null, "Markers", out markersCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "GetText", "get", "'Markers'");
                }

                // Get the first Marker.
                object markerObj = this.GetItem(markersCollectionObj, 0);
                // Get the Value.
                object valueObj;
                // Value is read as an object and formatted by Convert.ToString, which turns null
                // into string.Empty and a number into its text in the current culture.
                if (!Utilities.GetProperty(markerObj, null, "Value", out valueObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "GetText", "get", "'Value'");
                }

                // Convert the object to a string and return its value.
                return Convert.ToString(valueObj);
            }
            catch (Exception ex) {
                // The exception is traced in full and then summed up by the same "get 'Value'"
                // warning, whichever step actually failed.
                ScoutInterop.TraceException(TraceSource.Framework, ex);
                ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "GetText", "get", "'Value'");
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets the text.
        /// </summary>
        /// <param name="o">The target object.</param>
        /// <param name="value">The value to set.</param>
        public override void SetText(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string value) {
            // Unlike GetText, this lookup sits outside the try, so an Id that resolves to nothing
            // throws ArgumentNullException to the caller instead of being swallowed.
            object control = this.VerifyUltraGauge(o, "SetText");

            // Walks the same Gauges, Scales, Markers chain as GetText and takes index 0 at each
            // level, so the write goes to the same marker the read comes from.
            try {
                // Get the Gauges collection.
                object gaugesCollectionObj;
                if (!Utilities.GetProperty(control, null, "Gauges", out gaugesCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SetText", "get", "'Gauges'");
                }

                // Get the first Gauge.
                object gaugeObj = this.GetItem(gaugesCollectionObj, 0);
                // Get the Scales collection.
                object scalesCollectionObj;
                if (!Utilities.GetProperty(gaugeObj, null, "Scales", out scalesCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SetText", "get", "'Scales'");
                }

                // Get the first Scale.
                object scaleObj = this.GetItem(scalesCollectionObj, 0);
                // Get the Markers collection.
                object markersCollectionObj;
                if (!Utilities.GetProperty(scaleObj, null, "Markers", out markersCollectionObj)) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SetText", "get", "'Markers'");
                }

                // Get the first Marker.
                object markerObj = this.GetItem(markersCollectionObj, 0);
                // The string is passed to SetProperty as it is; this code does no parsing into a
                // number. A false result is only traced.
                object valueObj = value;
                if (!Utilities.SetProperty(markerObj, valueObj, null, "Value")) {
                    ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SetText", "set", "'Value'");
                }
            }
            catch (Exception ex) {
                // Exceptions from the walk or the write are traced and swallowed, so SetText
                // returns normally even when the value was not set.
                ScoutInterop.TraceException(TraceSource.Framework, ex);
                ScoutInterop.Trace(
                        TraceSource.Framework,
                        TraceLevel.Warning,
                        LOG_MESSAGE,
                        "SetText", "set", "'Value'");
            }
        }

        #region Private methods to separate get and set logic 

        /// <summary>
        /// Resolves the Id to the live gauge through the broker. When nothing is registered it
        /// throws ArgumentNullException naming "o", and methodName only labels the error trace.
        /// </summary>
        private object VerifyUltraGauge(RaltaRix.Virtual.Interfaces.ObjectUri o, string methodName) {
            object control = base.Broker.GetObjectFromId(o.Id);
            if (control == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Error,
                    LOG_MESSAGE,
                    methodName, "get", "UltraGauge");

                throw new ArgumentNullException("o");
            }

            return control;
        }

        /// <summary>
        /// Fetches one element by invoking a method named GetItem on the collection, with the index
        /// as its only argument. The search covers public, non-public, instance and static methods.
        /// </summary>
        private object GetItem(object gaugesCollection, int index) {
            object[] parameters = new object[] { index };
            object gaugeObj;
            // A failed invoke and a null result are handled the same way: a warning is traced and
            // null is returned, so callers cannot tell the two apart.
            if (!Utilities.InvokeMethod(gaugesCollection, parameters, "GetItem", out gaugeObj, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                || gaugeObj == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Warning,
                    LOG_MESSAGE,
                    "GetItem", "invoke", "'GetItem'");

                return null;
            }

            return gaugeObj;
        }

        #endregion
    }
}
