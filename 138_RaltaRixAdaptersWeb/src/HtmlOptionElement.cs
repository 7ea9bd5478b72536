/*
 * Wraps one native option of an HTML select list, passing Text, Value, Selected and Index straight
 * to the IHTMLOptionElement stored by Initialize. Every property goes through NativeOption, so any
 * access after disposal throws ObjectDisposedException. HtmlSelectElement uses Index to remove and
 * select options.
 */
#define USE_TRACE

using System;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.Design;
using Design = RaltaRix.Adapters.Web.Design;
using System.Drawing;
using mshtml;

namespace RaltaRix.Adapters.Web
{
	[ToolboxBitmap(typeof(Controls.RadioButton))]
	public class HtmlOptionElement : HtmlElement
	{
		#region Initialization
		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// The cast throws InvalidCastException if the native object is not an option, and the
			// field is set before base initialization runs.
			mIHTMLOptionElement = (IHTMLOptionElement)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the disposing path clears the native reference, and it does so under
				// SyncRoot so the reference is not dropped while another holder of the lock is
				// using it.
				lock (SyncRoot)
				{
					mIHTMLOptionElement = null;
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}

		#endregion

		#region Properties

		[Browsable(false)]
		public IHTMLOptionElement NativeOption
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);
				return mIHTMLOptionElement;
			}
		}

		private IHTMLOptionElement mIHTMLOptionElement;


		public override string Text
		{
			get { return NativeOption.text; }
			set { NativeOption.text = value; }
		}

		[Browsable(true)]
		[ReadOnly(false)]
		public override string Value
		{
			get { return NativeOption.value; }
			set { NativeOption.value = value; }
		}

		public bool Selected
		{
			get { return NativeOption.selected; }
			set { NativeOption.selected = value; }
		}

		public int Index
		{
			get { return NativeOption.index; }
		}

		#endregion
	}
}
