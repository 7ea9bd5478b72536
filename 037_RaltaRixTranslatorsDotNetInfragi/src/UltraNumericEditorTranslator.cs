/*
 * Adapts a numeric editor control, matched by its full type name, to the virtual text box
 * interface. It reads and writes the control's ReadOnly and Value properties by reflection through
 * Utilities. Every interface member first resolves the ObjectUri through the broker with
 * VerifyUltraNumeric, so an unknown id throws before any property is touched. Text is the Value
 * converted to a string by GetUltraNumericText, and appending, clearing and setting text all write
 * a string back into Value. SubscribeToEvents hooks the control's ValueChanged event,
 * OnValueChanged re-raises it to the broker as TextChanged, and UnSubscribeToEvents must get the
 * same object to detach that handler.
 */
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using System;
using System.Reflection;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class UltraNumericEditorTranslator : BaseControlTranslator, IVirtualTextBox
    {
        #region Constructors

        public UltraNumericEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region Fields

        /// <summary>
        /// Format with two slots: the calling method's name and the thing that could not be read.
        /// </summary>
        private const string LOG_MESSAGE = "UltraNumericEditorTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Full type name matched by Utilities.IsSubclassOf; the same check gates Supports, event
        /// wiring and the event handler.
        /// </summary>
        private const string ULTRA_NUMERIC_TYPE = "Infragistics.Win.UltraWinEditors.UltraNumericEditor";

        #endregion

        #region Overridden Properties

        /// <summary>
        /// Accepts an object when its type matches ULTRA_NUMERIC_TYPE; each match is traced at
        /// verbose level with its type and module.
        /// </summary>
        public override bool Supports(object o)
        {
            if (!Utilities.IsSubclassOf(o.GetType(), ULTRA_NUMERIC_TYPE))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraNumericEditorTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);

            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Both type names are returned only for supported objects; any other object gets an
            // empty string.
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualTextBox Implementation

        /// <summary>
        /// The password and maximum-length members always throw NotSupportedException; only the
        /// read-only, length, append, clear and text members reach the control.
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

        /// <summary>
        /// When ReadOnly can't be read or is null, this reports true, so a failed lookup reads as a
        /// read-only control rather than an editable one.
        /// </summary>
        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "GetReadOnly");
            object readOnlyAsObject;
            if (!Utilities.GetProperty(ultraNumeric, null, "ReadOnly", out readOnlyAsObject) || readOnlyAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetReadOnly", "'ReadOnly'");
                return true;
            }
            return (bool)readOnlyAsObject;
        }

        public virtual void SetReadOnly(ref ObjectUri o, bool value)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "SetReadOnly");
            // A failed set is only traced; the caller gets no error.
            if (!Utilities.SetProperty(ultraNumeric, value, null, "ReadOnly"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraNumericEditorTranslator.SetReadOnly: Failed to set 'ReadOnly'");
            }
        }

        /// <summary>
        /// Returns the length of the Value as text, or -1 when Value can't be read or is null. For
        /// example, a Value of 42.5 becomes "42.5" under a culture with a dot separator, giving 4.
        /// </summary>
        public virtual int GetTextLength(ref ObjectUri o)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "GetTextLength");
            string text;
            return GetUltraNumericText(ultraNumeric, out text)
                ? text.Length
                : -1;
        }

        /// <summary>
        /// Concatenates onto the current text and writes the whole string back into Value: a Value
        /// of 12 plus "3" writes "123". When Value is null or unreadable, the appended text is
        /// written alone.
        /// </summary>
        public virtual void AppendText(ref ObjectUri o, string text)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "AppendText");
            string currentText;
            if (!GetUltraNumericText(ultraNumeric, out currentText))
            {
                currentText = string.Empty;
            }

            if (!Utilities.SetProperty(ultraNumeric, currentText + text, null, "Value"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraNumericEditorTranslator.AppendText: Failed to set 'Value'");
            }
        }

        /// <summary>
        /// Clearing writes an empty string into Value rather than null; a rejected value is only
        /// traced.
        /// </summary>
        public virtual void Clear(ref ObjectUri o)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "Clear");
            if (!Utilities.SetProperty(ultraNumeric, string.Empty, null, "Value"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraNumericEditorTranslator.Clear: Failed to set 'Value'");
            }
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Returns an empty string, never null, when Value is missing or unreadable.
        /// </summary>
        public override string GetText(ref ObjectUri o)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "GetText");
            string text;
            return GetUltraNumericText(ultraNumeric, out text)
                ? text
                : string.Empty;
        }

        /// <summary>
        /// The string goes into Value unchanged, and the property setter decides whether to accept
        /// it; a failure only leaves a trace.
        /// </summary>
        public override void SetText(ref ObjectUri o, string value)
        {
            var ultraNumeric = VerifyUltraNumeric(o, "SetText");

            if (!Utilities.SetProperty(ultraNumeric, value, null, "Value"))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraNumericEditorTranslator.SetText: Failed to set 'Value' to {0}. Please confirm this is a valid value", value);
            }
        }

        /// <summary>
        /// Base subscriptions run first, whatever the type check below decides.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_NUMERIC_TYPE))
            {
                return;
            }

            // Looked up by name on the runtime type; an object without ValueChanged is traced and
            // left unhooked.
            var eventInfo = o.GetType().GetEvent("ValueChanged");
            if (eventInfo == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "'ValueChanged', event will not fire");
                return;
            }

            // The handler is rebuilt as a delegate of the event's own handler type, since the
            // event may declare a type other than Action<object, EventArgs>. Binding it to this
            // translator's method lets the same target and method be matched again on removal.
            Action<object, EventArgs> hook = OnValueChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            if (eventDelegate == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
                return;
            }
            eventInfo.AddEventHandler(o, eventDelegate);
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_NUMERIC_TYPE))
            {
                return;
            }

            var eventInfo = o.GetType().GetEvent("ValueChanged");
            if (eventInfo == null)
            {
                return;
            }

            // Delegates built from the same target and method compare equal, so this removes the
            // one added in SubscribeToEvents.
            Action<object, EventArgs> hook = OnValueChanged;
            var eventDelegate = Delegate.CreateDelegate(eventInfo.EventHandlerType, hook.Target, hook.Method);
            if (eventDelegate != null)
            {
                eventInfo.RemoveEventHandler(o, eventDelegate);
            }
        }

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Value changes are forwarded under the virtual text box's TextChanged name, keyed by the
        /// sender's object id. Exceptions are caught and traced, so none escapes into the control
        /// that raised the event.
        /// </summary>
        void OnValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (sender == null || !Utilities.IsSubclassOf(sender.GetType(), ULTRA_NUMERIC_TYPE))
                {
                    return;
                }

                ThrowEvent(Broker.GetObjectId(sender), "TextChanged");
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only checks that the id resolves to an object, not its type. A null result is traced at
        /// error level and thrown as ArgumentNullException naming o, so every caller stops here.
        /// </summary>
        object VerifyUltraNumeric(ObjectUri o, string methodName)
        {
            var resolvedObject = Broker.GetObjectFromId(o.Id);
            if (resolvedObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraNumericEditor");
                throw new ArgumentNullException("o");
            }

            return resolvedObject;
        }

        /// <summary>
        /// Returns false with text set to null when Value can't be read or is null. Otherwise text
        /// is Value formatted by Convert.ToString with the current culture.
        /// </summary>
        private bool GetUltraNumericText(object ultraNumeric, out string text)
        {
            object valueAsObject;
            if (!Utilities.GetProperty(ultraNumeric, null, "Value", out valueAsObject) || valueAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetUltraNumericText", "'Value'");

                text = null;
                return false;
            }
            text = Convert.ToString(valueAsObject);
            return true;
        }

        #endregion
    }
}
