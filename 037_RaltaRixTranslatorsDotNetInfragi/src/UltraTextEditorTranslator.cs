using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using System;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    /// <summary>
    /// Translates the Infragistics UltraTextEditor (reached by reflection, as InfragisticsTranslator's other
    /// translators) as a virtual text box: its text is the control's Text, the rest its own properties of the same names.
    /// </summary>
    public class UltraTextEditorTranslator : BaseControlTranslator, IVirtualTextBox
    {
        #region Constructors

        public UltraTextEditorTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }

        #endregion

        #region Fields

        private const string LOG_MESSAGE = "UltraTextEditorTranslator.{0}: Failed to get {1}";
        private const string ULTRA_TEXT_EDITOR_TYPE = "Infragistics.Win.UltraWinEditors.UltraTextEditor";

        #endregion

        #region Overridden Properties

        public override bool Supports(object o)
        {
            if (o == null || !Utilities.IsSubclassOf(o.GetType(), ULTRA_TEXT_EDITOR_TYPE))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraTextEditorTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);

            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualTextBox Implementation

        public virtual bool GetIsPassword(ref ObjectUri o)
        {
            return GetPasswordChar(ref o) != default(char);
        }

        public virtual void SetIsPassword(ref ObjectUri o, bool value)
        {
            SetPasswordChar(ref o, value ? '*' : default(char));
        }

        public virtual char GetPasswordChar(ref ObjectUri o)
        {
            object passwordChar = GetEditorProperty(o, "GetPasswordChar", "PasswordChar");
            return passwordChar == null ? default(char) : (char)passwordChar;
        }

        public virtual void SetPasswordChar(ref ObjectUri o, char value)
        {
            SetEditorProperty(o, "SetPasswordChar", "PasswordChar", value);
        }

        public virtual int GetMaxLength(ref ObjectUri o)
        {
            object maxLength = GetEditorProperty(o, "GetMaxLength", "MaxLength");
            return maxLength == null ? -1 : (int)maxLength;
        }

        public virtual void SetMaxLength(ref ObjectUri o, int value)
        {
            SetEditorProperty(o, "SetMaxLength", "MaxLength", value);
        }

        public virtual bool GetReadOnly(ref ObjectUri o)
        {
            object readOnly = GetEditorProperty(o, "GetReadOnly", "ReadOnly");
            return readOnly == null || (bool)readOnly;
        }

        public virtual void SetReadOnly(ref ObjectUri o, bool value)
        {
            SetEditorProperty(o, "SetReadOnly", "ReadOnly", value);
        }

        public virtual int GetTextLength(ref ObjectUri o)
        {
            return GetText(ref o).Length;
        }

        public virtual void AppendText(ref ObjectUri o, string text)
        {
            SetText(ref o, GetText(ref o) + text);
        }

        public virtual void Clear(ref ObjectUri o)
        {
            SetText(ref o, string.Empty);
        }

        #endregion

        #region Private Methods

        object VerifyUltraTextEditor(ObjectUri o, string methodName)
        {
            var resolvedObject = Broker.GetObjectFromId(o.Id);
            if (resolvedObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "UltraTextEditor");
                throw new ArgumentNullException("o");
            }

            return resolvedObject;
        }

        object GetEditorProperty(ObjectUri o, string methodName, string propertyName)
        {
            object editor = VerifyUltraTextEditor(o, methodName);
            object value;
            if (!Utilities.GetProperty(editor, null, propertyName, out value) || value == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, methodName, "'" + propertyName + "'");
                return null;
            }
            return value;
        }

        void SetEditorProperty(ObjectUri o, string methodName, string propertyName, object value)
        {
            object editor = VerifyUltraTextEditor(o, methodName);
            if (!Utilities.SetProperty(editor, value, null, propertyName))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraTextEditorTranslator.{0}: Failed to set '{1}'", methodName, propertyName);
            }
        }

        #endregion
    }
}
