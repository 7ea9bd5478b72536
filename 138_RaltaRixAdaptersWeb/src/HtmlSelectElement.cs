/*
 * Wraps a native HTML select element and exposes its options, its selection and its owning form.
 * Options and FormElement are rebuilt on every read by GetOptions and GetFormElement. When Process
 * reports InvokeRequired, these two methods pass themselves to Process.Invoke through a cached
 * delegate; otherwise they query the native element directly. The selected option, value and text
 * all derive from the native selectedIndex. The find, select and remove helpers locate an option
 * by scanning Options and then act on its Index. Initialize must run before use, since every
 * member reads the native interfaces it stores, and those getters throw once the object is
 * disposed.
 */
#define USE_TRACE

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Design;
using Design=RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using mshtml;

namespace RaltaRix.Adapters.Web
{
	#region HtmlSelectElement

	[TargetDescription(2, "Name", "Name")]
	[Designer("RaltaRix.Adapters.Web.Design.HtmlSelectElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmap(typeof(Controls.Select))]
	[ToolboxItem(false)]
	public class HtmlSelectElement : HtmlElement, IHtmlFormItem
	{
		#region IComboBoxTarget Implementation

		/// <summary>
		/// Static key under which Updated handlers are stored through AddEventHandler and
		/// RemoveEventHandler; because it is static, every instance uses the same key object.
		/// </summary>
		protected static readonly object UpdatedEvent = new object();
		public event EventHandler Updated
		{
			add { AddEventHandler(UpdatedEvent, value); }
			remove { RemoveEventHandler(UpdatedEvent, value); }
		}
		#endregion

		#region Properties

		#region Native Object

		[Browsable(false)]
		public IHTMLSelectElement NativeSelectElement 
		{ 
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLSelectElement;
			}
		}

		private IHTMLSelectElement mIHTMLSelectElement;

		[Browsable(false)]
		public IHTMLSelectElement2 NativeSelectElement2
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLSelectElement2;
			}
		}

		private IHTMLSelectElement2 mIHTMLSelectElement2;
		#endregion

		public bool Multiple
		{
			get { return NativeSelectElement.multiple; }
			set { NativeSelectElement.multiple = value; }
		}

		public int Size
		{
			get { return NativeSelectElement.size; }
			set { NativeSelectElement.size = value; }
		}

		[Browsable(true)]
		[ReadOnly(false)]
		[Description("Gets or sets the name that was assigned to this element by its developer.")]
		public override string Name
		{
			get { return NativeSelectElement.name; }
			set { NativeSelectElement.name = value; }
		}

		[Browsable(false)]
		public string SelectedValue
		{
			get
			{
				// A selectedIndex of -1 means nothing is selected, so null is returned instead of
				// a value.
				if (SelectedOption == null)
					return null;
				return SelectedOption.Value;
			}
		}

		[Browsable(false)]
		public string SelectedText
		{
			get
			{
				if (SelectedOption == null)
					return null;
				return SelectedOption.Text;
			}
		}

		[Browsable(false)]
		public HtmlOptionElement SelectedOption
		{
			get
			{
				HtmlOptionElement selected = null;
				// Only indices above -1 are looked up; for example, selectedIndex 2 returns the
				// wrapper at Options[2], built fresh for this call. The as cast yields null if
				// that item is not an HtmlOptionElement.
				if (SelectedIndex >-1)
					selected = Options[SelectedIndex] as HtmlOptionElement;
				return selected;
			}
		}

		[Browsable(false)]
		public int SelectedIndex 
		{
			get { return NativeSelectElement.selectedIndex; }
			set { NativeSelectElement.selectedIndex = value; }
		}
		
		[Browsable(false)]
		public HtmlElementCollection Options
		{
			get { return GetOptions(); }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public HtmlFormElement FormElement
		{
			get { return GetFormElement();}
		}

		[Browsable(true)]
		[ReadOnly(true)]
		[Description("Gets value of this target.")]
		public override string Value
		{
			get
			{
				// No selection gives an empty string rather than null, and there is no setter;
				// selection changes go through the SelectOption methods.
				String value = SelectedValue;
				if (value != null)
					return value;
				else
					return String.Empty;
			}
		}
		#endregion

		#region Methods

		#region Protected
		protected virtual HtmlElementCollection GetOptions()
		{
			// When InvokeRequired is true, the call re-enters this same method via Process.Invoke;
			// the delegate is created once and then reused.
			if(this.Process.InvokeRequired)
			{
				if(mGetOptionsDelegate == null)
					mGetOptionsDelegate = new HtmlObject.GetElementCollectionDelegate(GetOptions);
				return this.Process.Invoke(mGetOptionsDelegate, null) as HtmlElementCollection;
			}
			else
			{
				try
				{
					// Each native item is wrapped through Document.CreateElement, so every call
					// returns a new collection of new wrappers in native order; length is read
					// again on each pass of the loop.
					HtmlElement[ ] items = new HtmlElement[NativeSelectElement.length];
					for(int iter = 0; iter < NativeSelectElement.length; iter++)
					{
						items[iter] = this.Document.CreateElement((IHTMLElement)NativeSelectElement.item(iter, 0));
					}
					return new HtmlElementCollection(items);
				}
				catch(Exception e)
				{
					// Failures are published and then rethrown, so callers still see the original
					// exception.
					Diagnostic.PublishException(e, null);
					throw;
				}
			}
		}
		private HtmlObject.GetElementCollectionDelegate mGetOptionsDelegate = null;

		protected virtual HtmlFormElement GetFormElement()
		{
			if(this.Process.InvokeRequired)
			{
				if(mGetFormElementDelegate == null)
					mGetFormElementDelegate = new HtmlObject.GetFormElementDelegate(GetFormElement);
				return this.Process.Invoke(mGetFormElementDelegate, null) as HtmlFormElement;
			}
			else
			{
				try
				{
					HtmlFormElement value = null;
					// A select outside any form has no form element, so the result stays null.
					IHTMLElement element = NativeSelectElement.form as IHTMLElement;
					if(element != null)
						value = this.Document.CreateElement(element) as HtmlFormElement;

					return value;
				}
				catch(Exception e)
				{
					Diagnostic.PublishException(e, null);
					throw;
				}
			}
		}
		private HtmlObject.GetFormElementDelegate mGetFormElementDelegate = null;
		#endregion

		#region Public
		#region Initialization
		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// Both casts must succeed, or Initialize throws before base initialization runs.
			mIHTMLSelectElement = (IHTMLSelectElement)nativeObject;
			mIHTMLSelectElement2 = (IHTMLSelectElement2)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Native references are cleared under SyncRoot only when disposing; after that the
				// NativeSelectElement getters throw ObjectDisposedException.
				lock (SyncRoot)
				{
					mIHTMLSelectElement = null;
					mIHTMLSelectElement2 = null;
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}
		#endregion

		#region Options Manipulation
		/// <summary>
		/// Removes the option at the given index.
		/// </summary>
		/// <param name="index">The index of the option.</param>
		/// <exception cref="IndexOutOfRangeException">
		/// When the given index is invalid.
		/// </exception>
		public void RemoveOptionByIndex(int index)
		{
			// Valid indices run from 0 to length - 1; any other value throws rather than reaching
			// the native remove call.
			if(index < 0 || index >= NativeSelectElement.length)
				throw new IndexOutOfRangeException();
			NativeSelectElement.remove(index);
		}

		/// <summary>
		/// Removes the option with the given value.
		/// </summary>
		/// <param name="value">The value to remove.</param>
		public void RemoveOptionByValue(string value)
		{
			HtmlOptionElement option = FindOptionByValue(value);
			RemoveOption(option);
		}

		/// <summary>
		/// Removes the option with the given text.
		/// </summary>
		/// <param name="text">The text of the option to remove.</param>
		public void RemoveOptionByText(string text)
		{
			HtmlOptionElement option = FindOptionByText(text);
			RemoveOption(option);
		}

		/// <summary>
		/// Removes the given option.
		/// </summary>
		/// <param name="option">The option to remove.</param>
		/// <exception cref="IndexOutOfRangeException">
		/// When the given option is invalid.
		/// </exception>
		public void RemoveOption(HtmlOptionElement option)
		{
			// Removal goes by the option's native Index, which RemoveOptionByIndex checks against
			// this select's length.
			RemoveOptionByIndex(option.Index);
		}

		/// <summary>
		/// Selects the option at the given index.
		/// </summary>
		/// <param name="index">The index of the option.</param>
		/// <param name="raiseEvent">Whether the onchange event should be raised or not.</param>
		public bool SelectOptionByIndex(int index, bool raiseEvent)
		{
			// Unlike removal, an out-of-range index is reported by returning false, and the
			// selection is left unchanged.
			if(index < 0 || index >= NativeSelectElement.length)
				return false;

			NativeSelectElement.selectedIndex = index;
			// onchange is raised explicitly, and only after the new index is set, so handlers see
			// the updated selection.
			if(raiseEvent)
				RaiseEvent(HtmlEvent.onchange);
			return true;
		}

		/// <summary>
		/// Selects the option with the given value.
		/// </summary>
		/// <param name="value">The value to select.</param>
		/// <param name="raiseEvent">Whether the onchange event should be raised or not.</param>
		public bool SelectOptionByValue(string value, bool raiseEvent)
		{
			HtmlOptionElement option = FindOptionByValue(value);
			// The && stops at a missing option, so no match returns false without touching the
			// selection.
			return (option != null && SelectOptionByIndex(option.Index, raiseEvent));
		}

		/// <summary>
		/// Selects the option with the given text.
		/// </summary>
		/// <param name="text">The text of the option to select.</param>
		/// <param name="raiseEvent">Whether the onchange event should be raised or not.</param>
		public bool SelectOptionByText(string text, bool raiseEvent)
		{
			HtmlOptionElement option = FindOptionByText(text);
			return (option != null && SelectOptionByIndex(option.Index, raiseEvent));
		}

		/// <summary>
		/// Selects the option at the given index.
		/// </summary>
		/// <param name="index">The index of the option.</param>
		public bool SelectOptionByIndex(int index)
		{
			// These overloads always raise onchange.
			return SelectOptionByIndex(index, true);
		}

		/// <summary>
		/// Selects the option with the given value.
		/// </summary>
		/// <param name="value">The value of the option to select.</param>
		public bool SelectOptionByValue(string value)
		{
			return SelectOptionByValue(value, true);
		}

		/// <summary>
		/// Selects the option with the given text.
		/// </summary>
		/// <param name="text">The text of the option to select.</param>
		public bool SelectOptionByText(string text)
		{
			return SelectOptionByText(text, true);
		}

		/// <summary>
		/// Finds the option with the given text.
		/// </summary>
		/// <param name="text">The text of the option to select.</param>
		public HtmlOptionElement FindOptionByText(string text)
		{
			HtmlOptionElement foundOption = null;

			// The loop does not stop at a match, so with duplicate texts the last matching option
			// is returned, and with no match the result is null. The comparison is ordinal and
			// case-sensitive, because it uses string ==.
			foreach (HtmlOptionElement	option in Options)
			{
				if (option.Text == text)
					foundOption = option;
			}

			return foundOption;
		}

		/// <summary>
		/// Finds the option with the given value.
		/// </summary>
		/// <param name="value">The value of the option to find.</param>
		public HtmlOptionElement FindOptionByValue(string value)
		{
			HtmlOptionElement foundOption = null;

			// Same scan by Value: the last duplicate wins, and no match gives null.
			foreach (HtmlOptionElement	option in Options)
			{
				if (option.Value == value)
					foundOption = option;
			}

			return foundOption;
		}
		#endregion

		#region IComboListTarget Implementation

		public int Count
		{
			// Counting builds the full Options collection, wrapping every option.
			get{ return Options.Count ; }
		}


		#endregion
		#endregion

		#region IListTarget Implementation

		public string[] GetItems(bool gdi)
		{
			// Options is read once, so the count and the items come from the same snapshot; the
			// item texts are returned in list order.
			HtmlElementCollection options = Options;
			string[]	items = new string[options.Count];
			for(int i = 0; i < options.Count; i++)
			{
				HtmlOptionElement option = (HtmlOptionElement)options[i];
				items[i] = option.Text;
			}
			return items;
		}
		#endregion
		#endregion
	}
	#endregion
}
