/*
 * Exposes a native MSHTML textarea as a text-box target, mapping name, value, default value,
 * read-only state, size and wrapping onto the native element. Initialize stores the native
 * interface before base initialization. Dispose clears it under SyncRoot, after which every
 * property that goes through NativeTextAreaElement throws ObjectDisposedException. The owning form
 * is looked up on the process thread and wrapped through the document, and text edits go through
 * the inherited Text property.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web
{
	[Designer("RaltaRix.Adapters.Web.Design.HtmlTextAreaElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxItem(false), ToolboxBitmap(typeof(TextArea)), TargetDescription(2, "Name", "Name")]
	public class HtmlTextAreaElement : HtmlElement, ITextBoxBaseTarget
	{
		#region HtmlObject Members
		public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, 
			InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			this.mIHTMLTextAreaElement = ((mshtml.IHTMLTextAreaElement)nativeObject);
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing) 
			{
				lock(this.SyncRoot)
				{
					this.mIHTMLTextAreaElement = null;
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		#endregion
		
		#region Properties
		private mshtml.IHTMLTextAreaElement mIHTMLTextAreaElement;
		[Browsable(false)]
		public mshtml.IHTMLTextAreaElement NativeTextAreaElement
		{
			get{if(this.IsDisposed){throw new ObjectDisposedException(this.GetType().Name);} return this.mIHTMLTextAreaElement;}
		}
		
		[Browsable(true), ReadOnly(false),  Description("Gets or sets the name that was assigned to this element by its developer.")]
		public override string Name
		{
			get{return this.NativeTextAreaElement.name;}
			set{this.NativeTextAreaElement.name = value;}
		}
		[Browsable(true), ReadOnly(false)]
		public override string Value
		{
			get{return this.NativeTextAreaElement.value;}
			set{this.NativeTextAreaElement.value = value;}
		}
		public string DefaultValue
		{
			get{return this.NativeTextAreaElement.defaultValue;}
			set{this.NativeTextAreaElement.defaultValue = value;}
		}
		public bool ReadOnly
		{
			get{return this.NativeTextAreaElement.readOnly;}
			set{this.NativeTextAreaElement.readOnly = value;}
		}
		
		public int Columns
		{
			get{return this.NativeTextAreaElement.cols;}
			set{this.NativeTextAreaElement.cols = value;}
		}
		public int Rows
		{
			get{return this.NativeTextAreaElement.rows;}
			set{this.NativeTextAreaElement.rows = value;}
		}
		/// <summary>
		/// Any wrap value other than "off", compared case-insensitively after trimming, reads as
		/// true; setting true writes "soft" and false writes "off".
		/// </summary>
		public bool Wrap
		{
			get{string wrap = this.NativeTextAreaElement.wrap.ToUpper().Trim(); return wrap != "OFF";}
			set{this.NativeTextAreaElement.wrap = value ? "soft" : "off";}
		}
		
		[Browsable(false)]
		public HtmlFormElement FormElement
		{
			get{return this.GetFormElement();}
		}
		
		/// <summary>
		/// Moves onto the process thread through a cached delegate when needed. Returns null when
		/// the textarea has no enclosing form or the element the document creates is not an
		/// HtmlFormElement.
		/// </summary>
		protected virtual HtmlFormElement GetFormElement()
		{
			if(this.Process.InvokeRequired)
			{
				if(this.mGetFormElementDelegate == null){this.mGetFormElementDelegate = new HtmlObject.GetFormElementDelegate(this.GetFormElement);}
				return this.Process.Invoke(this.mGetFormElementDelegate, null) as HtmlFormElement;
			}
			try
			{
				HtmlFormElement result = null;
				mshtml.IHTMLElement nativeForm = this.NativeTextAreaElement.form as mshtml.IHTMLElement;
				if(nativeForm != null)
				{
					result = this.Document.CreateElement(nativeForm) as HtmlFormElement;
				}
				return result;
			}
			catch(Exception e)
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException(e);
				throw;
			}
		}
		private HtmlObject.GetFormElementDelegate mGetFormElementDelegate;
		
		/// <summary>
		/// Always reports int.MaxValue and ignores assignments.
		/// </summary>
		[ReadOnly(true)]
		public int MaxLength
		{
			get{return int.MaxValue;}
			set{}
		}
		
		/// <summary>
		/// Counts the characters of InnerText, or 0 when it is null.
		/// </summary>
		public int TextLength
		{
			get{string s = this.InnerText; return (s != null) ? s.Length : 0;}
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Reads the inherited Text, joins the new text on and writes the whole string back.
		/// </summary>
		public void AppendText(string text)
		{
			this.Text += text;
		}
		public void Clear()
		{
			this.Text = "";
		}
		#endregion
	}
}
