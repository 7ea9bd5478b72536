/*
 * Exposes a Windows Forms MaskedTextBox through the IVirtualTextBox contract. Each operation
 * resolves the ObjectUri's Id through the broker and then reads or writes the matching property on
 * the control. When the Id does not resolve to a MaskedTextBox, the getters, SetIsPassword and
 * SetMaxLength throw ArgumentNullException naming "o". SetPasswordChar, SetReadOnly, AppendText
 * and Clear skip the call silently in that case.
 */
namespace RaltaRix.Translators.DotNet.WindowsForms 
{
	using System;
	using System.Windows.Forms;
	
	using Torrovio.Remoting;
	using RaltaRix.Virtual.Interfaces;
	using RaltaRix.Translators.DotNet.Virtual;

	public class MaskedTextBoxTranslator : BaseControlTranslator, IVirtualTextBox
	{
        #region operations

        public MaskedTextBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
		{}

		/// <summary>
		/// Accepts MaskedTextBox and its subclasses. Null returns false before the type test.
		/// </summary>
		public override Boolean Supports(Object o)
		{
			if (o == null)
				return false;
			
			if (o is MaskedTextBox)
				return true;
			
			return false;
		}

        /// <summary>
        /// Returns the contract's assembly-qualified name for supported objects, and an empty
        /// string otherwise, matching TargetTypeName.
        /// </summary>
        public override String VirtualInterfaceTypeName(object o)
        {
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualTextBox,RaltaRix.Virtual.Interfaces";

			return String.Empty;
        }

		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualTextBox, RaltaRix.Adapters.Virtual";			

			return String.Empty;
		}

        #endregion

        #region TextBoxBase
        public virtual Boolean GetIsPassword(ref ObjectUri o)
		{
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            // Password mode is read from PasswordChar. The null character '\0' means no masking,
            // and any other character means the text is masked.
            return (target.PasswordChar != '\0');
        }

		public virtual void SetIsPassword(ref ObjectUri o, Boolean value)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            // Turning masking on always uses '*', which replaces any custom character set through
            // SetPasswordChar. Turning it off resets the character to '\0'.
            if (value)
				target.PasswordChar = '*';
            else
				target.PasswordChar = '\0';
		}

        public virtual System.Char GetPasswordChar(ref ObjectUri o)
        {
			MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.PasswordChar;
        }

		/// <summary>
		/// Sets any character directly, including '\0' to turn masking off. An unresolved Id is
		/// ignored.
		/// </summary>
		public virtual void SetPasswordChar(ref ObjectUri o, System.Char value)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target != null)
                target.PasswordChar = value;
        }

		public virtual System.Int32 GetMaxLength(ref ObjectUri o)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.MaxLength;
        }

		public virtual void SetMaxLength(ref ObjectUri o, System.Int32 value)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            // The value is handed to MaxLength unchanged, so any range check is left to the
            // control.
            target.MaxLength = value;
        }

		public virtual Boolean GetReadOnly(ref ObjectUri o)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.ReadOnly;
        }

		public virtual void SetReadOnly(ref ObjectUri o, Boolean value)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target != null)
                target.ReadOnly = value;
        }

		public virtual Int32 GetTextLength(ref ObjectUri o)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target == null)
                throw new ArgumentNullException("o");

            return target.TextLength;
        }

		public virtual void AppendText(ref ObjectUri o, string text)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            // Appends at the end of the current text. An Id that does not resolve to a
            // MaskedTextBox does nothing, as in Clear below.
            if (target != null)
                target.AppendText(text);
        }

		public virtual void Clear(ref ObjectUri o)
        {
            MaskedTextBox target = Broker.GetObjectFromId(o.Id) as MaskedTextBox;
            if (target != null)
                target.Clear();
        }
        #endregion
	}
}
