/*
 * Exposes a WPF RichTextBox through the virtual rich-text and text-box interfaces. Every accessor
 * resolves the ObjectUri with GetUIElement, and most then work on a TextRange spanning the whole
 * FlowDocument: it is saved as RTF for GetRtf, loaded from RTF for SetRtf, and read as plain text
 * for GetText and GetTextLength. Maximum length and plain SetText are rejected; text is replaced
 * through SetRtf or added through AppendText. SubscribeToEvents forwards TextChanged to the broker
 * under the same name.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RichTextBox = System.Windows.Controls.RichTextBox;
using TextRange = System.Windows.Documents.TextRange;
using System.Windows.Controls;

namespace RaltaRix.Translators.DotNet.WPF
{
    /// <summary>
    /// Implements a translator for objects implementing IWPFRichTextBox.
    /// </summary>
    public class WPFRichTextBoxTranslator : WPFFrameworkElementTranslator, IVirtualRichTextBox, IWPFRichTextBox
    {
        public WPFRichTextBoxTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }
		/// <summary>
		/// Accepts only RichTextBox instances; null is rejected.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null) return false;
			if (o is System.Windows.Controls.RichTextBox)
				return true;
			return false;
		}
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFRichTextBox, RaltaRix.Adapters.DotNet.Interfaces";
			else
				return string.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.RichTextBox, RaltaRix.Adapters.DotNet";
			else
				return string.Empty;
		}

		/// <summary>
		/// Serializes the whole document as RTF into memory, then decodes those bytes as UTF-8 into
		/// the returned string.
		/// </summary>
		public virtual string GetRtf(ref ObjectUri o)
		{
			  RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
			  if (rtb == null) throw new ArgumentNullException("o");
			  using (MemoryStream stream = new MemoryStream())
			  {
				  new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Save(stream, DataFormats.Rtf);
				  // ToArray copies out only the written bytes, whatever the stream's capacity.
				  return Encoding.UTF8.GetString(stream.ToArray());
			  }
		}

		/// <summary>
		/// Encodes the string as UTF-8 and loads it over the whole document range, replacing all
		/// existing content.
		/// </summary>
		public virtual void SetRtf(ref ObjectUri o, string value)
		{
			  RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
			  if (rtb == null) throw new ArgumentNullException("o");
			  using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
			  {
				  new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Load(stream, DataFormats.Rtf);
			  }
		}

		/// <summary>
		/// Plain text of the full document, with no formatting.
		/// </summary>
		public override string GetText(ref ObjectUri o)
		{
			  RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
			  if (rtb == null) throw new ArgumentNullException("o");
			  return new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text;
		}

		/// <summary>
		/// Counts the characters of the same plain text that GetText returns, so paragraph
		/// separators in that text count too.
		/// </summary>
		public virtual int GetTextLength(ref ObjectUri o)
		{
			  RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
			  if (rtb == null) throw new ArgumentNullException("o");
            return new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text.Length;
		}

		/// <summary>
		/// A WPF RichTextBox has no maximum length, so the request is refused.
		/// </summary>
		public virtual int GetMaxLength(ref ObjectUri o)
		{
            throw new NotSupportedException();
		}

		/// <summary>
		/// Adds the text at the end of the document through the control's own AppendText.
		/// </summary>
		public virtual void AppendText(ref ObjectUri o, string text)
		{
			  RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
			  if (rtb == null) throw new ArgumentNullException("o");
			  rtb.AppendText(text);
		}

		/// <summary>
		/// Removing every block empties the document while keeping the control and its document.
		/// </summary>
		public virtual void Clear(ref ObjectUri o)
		{
            RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
            if (rtb == null) throw new ArgumentNullException("o");
            rtb.Document.Blocks.Clear();
            
		}

		/// <summary>
		/// IsReadOnly blocks user edits only; the SetRtf, AppendText and Clear calls here still
		/// change the document.
		/// </summary>
		public virtual bool GetReadOnly(ref ObjectUri o)
		{
            RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
            if (rtb == null) throw new ArgumentNullException("o");
            return rtb.IsReadOnly;
		}

		public virtual void SetMaxLength(ref ObjectUri o, int length)
		{ 
            throw new NotSupportedException();
		}

		public virtual void SetReadOnly(ref ObjectUri o, bool isReadOnly)
		{
            RichTextBox rtb = this.GetUIElement<System.Windows.Controls.RichTextBox>(o);
            if (rtb == null) throw new ArgumentNullException("o");
            rtb.IsReadOnly = isReadOnly;
		}

        /// <summary>
        /// Plain-text replacement is refused; SetRtf replaces the content.
        /// </summary>
        public override void SetText(ref ObjectUri o, string value)
        {
            throw new NotSupportedException();
        }


        #region eventing
        /// <summary>
        /// The base subscriptions come first; a non-RichTextBox argument throws only after them.
        /// </summary>
        public override void SubscribeToEvents(object o)
        {
            base.SubscribeToEvents(o);
            RichTextBox item = o as System.Windows.Controls.RichTextBox;
            if (item == null)
                throw new ArgumentNullException("o");

            item.TextChanged += OnTextChanged;            
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            RichTextBox item = o as System.Windows.Controls.RichTextBox;
            if (item == null)
                throw new ArgumentNullException("o");

            item.TextChanged -= OnTextChanged;
        }

        /// <summary>
        /// Raised for every document change, including those made by SetRtf, AppendText and Clear.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            base.ThrowEvent(this.Broker.GetIdFromObject(sender), "TextChanged");
        }
        #endregion
    }
}
