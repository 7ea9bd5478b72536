/*
 * Exposes a WPF PasswordBox through the generic text-box interfaces. Text reads and writes map to
 * the Password property, and length and limit calls map to Password.Length and MaxLength. Each
 * accessor resolves the ObjectUri with GetUIElement and throws ArgumentNullException when it does
 * not resolve to a PasswordBox. SubscribeToEvents forwards PasswordChanged to the broker as a
 * "TextChanged" event, so callers see it as an ordinary text box.
 */
using System;
using System.Windows;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using PasswordBox = System.Windows.Controls.PasswordBox;

namespace RaltaRix.Translators.DotNet.WPF
{
    /// <summary>
    /// Implements a translator for objects implementing IWPFPasswordBox
    /// </summary>
    public class WPFPasswordBoxTranslator : WPFFrameworkElementTranslator, IVirtualTextBox, IWPFTextBox
    {
		public WPFPasswordBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }
		/// <summary>
		/// Accepts only PasswordBox instances; null is rejected.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) return false;
			if (o is System.Windows.Controls.PasswordBox)
				return true;
			return false;
		}
		/// <summary>
		/// Reports the generic WPF text box interface, so adapters handle this control as a text
		/// box.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFTextBox, RaltaRix.Adapters.DotNet.Interfaces";
			else
				return string.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.TextBox, RaltaRix.Adapters.DotNet";
			else
				return string.Empty;
		}

		/// <summary>
		/// Returns the plain password string, not a masked form.
		/// </summary>
		public override string GetText(ref ObjectUri o)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			return (item as PasswordBox).Password;
		}

		public override void SetText(ref ObjectUri o, string value)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			(item as PasswordBox).Password = value;
		}

		/// <summary>
		/// Counts the UTF-16 characters of the password.
		/// </summary>
		public virtual int GetTextLength(ref ObjectUri o)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			return (item as PasswordBox).Password.Length;
		}

		/// <summary>
		/// A WPF PasswordBox treats a MaxLength of 0 as no limit.
		/// </summary>
		public virtual int GetMaxLength(ref ObjectUri o)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			return (item as PasswordBox).MaxLength;
		}

		/// <summary>
		/// Reads, concatenates and writes back through the Password setter; "ab" plus "c" gives
		/// "abc", and a null text leaves the value unchanged.
		/// </summary>
		public virtual void AppendText(ref ObjectUri o, string text)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
            item.Password += text;		
		}

		/// <summary>
		/// Delegates to PasswordBox.Clear, which empties the password.
		/// </summary>
		public virtual void Clear(ref ObjectUri o)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			(item as PasswordBox).Clear();
		}

		/// <summary>
		/// Always reports false, without looking at the control.
		/// </summary>
		public virtual bool GetReadOnly(ref ObjectUri o)
		{
            return false;
		}

		public virtual void SetMaxLength(ref ObjectUri o, int length)
		{
			PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
			if (item == null) throw new ArgumentNullException("o");
			 (item as PasswordBox).MaxLength = length;
		}

		public virtual void SetReadOnly(ref ObjectUri o, bool isReadOnly)
		{
			throw new NotImplementedException();
		}
        
        /// <summary>
        /// Always true, because every supported control is a PasswordBox.
        /// </summary>
        public virtual bool GetIsPassword(ref ObjectUri o)
        {
            return true;
        }

        public virtual void SetIsPassword(ref ObjectUri o, bool value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the mask character currently shown for each typed character.
        /// </summary>
        public virtual char GetPasswordChar(ref ObjectUri o)
        {
            PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
            if (item == null) throw new ArgumentNullException("o");
            return item.PasswordChar;
        }

        public virtual void SetPasswordChar(ref ObjectUri o, char pchar)
        {
            PasswordBox item = this.GetUIElement<System.Windows.Controls.PasswordBox>(o);
            if (item == null) throw new ArgumentNullException("o");
            item.PasswordChar = pchar;
        }

        #region eventing
        /// <summary>
        /// The base subscriptions come first; a non-PasswordBox argument throws only after them.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            PasswordBox item = o as System.Windows.Controls.PasswordBox;
            if (item == null)
                throw new ArgumentNullException("o");

            // Every password change, typed or set through SetText or AppendText, is reported as
            // "TextChanged".
            item.PasswordChanged += OnTextChanged;            
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            PasswordBox item = o as System.Windows.Controls.PasswordBox;
            if (item == null)
                throw new ArgumentNullException("o");

            item.PasswordChanged -= OnTextChanged;
        }

        /// <summary>
        /// Reports under the id the broker holds for the sending control.
        /// </summary>
        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "TextChanged");
        }
        #endregion
    }
}
