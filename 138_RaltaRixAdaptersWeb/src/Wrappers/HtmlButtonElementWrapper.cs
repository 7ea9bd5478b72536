/*
 * Implements IHTMLButtonElement over a wrapped button element using the same reflection-first,
 * direct-call-fallback pattern as the anchor wrapper, so RPC_E_WRONG_THREAD failures are retried
 * first. type and form are read-only.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers
{
	public class HtmlButtonElementWrapper : BaseWrapper, IHTMLButtonElement
	{
		private IHTMLButtonElement mHtmlElement;
		public HtmlButtonElementWrapper(IHTMLButtonElement element)
		{
			this.mHtmlElement = element;
		}

		/// <summary>
		/// InvokeMethod casts the returned range to IHTMLTxtRange; if that call or cast fails in a
		/// way that is not retried, createTextRange runs a second time directly on the element.
		/// </summary>
		public IHTMLTxtRange createTextRange()
		{
			IHTMLTxtRange returnValue;
			if (InvokeMethod(mHtmlElement, "createTextRange", out returnValue))
			{
				return returnValue;
			}
			return mHtmlElement.createTextRange();
		}

		public string type { get { string value; if (GetProperty(mHtmlElement, "type", out value)) { return value; } return mHtmlElement.type; } }
		public string value {
			get
			{
				string value; if (GetProperty(mHtmlElement, "value", out value)) { return value; } return mHtmlElement.value;
			}
			set { if (SetProperty(mHtmlElement, "value", value)) { return; } mHtmlElement.value = value; }
		}
		public string name
		{
			get
			{
				string value; if (GetProperty(mHtmlElement, "name", out value)) { return value; } return mHtmlElement.name;
			}
			set { if (SetProperty(mHtmlElement, "name", value)) { return; } mHtmlElement.name = value; }
		}
		public object status
		{
			get
			{
				object value; if (GetProperty(mHtmlElement, "status", out value)) { return value; } return mHtmlElement.status;
			}
			set { if (SetProperty(mHtmlElement, "status", value)) { return; } mHtmlElement.status = value; }
		}
		/// <summary>
		/// A bool property, so a boxed value of any other type fails the cast in GetProperty and
		/// the value is read again through the interface.
		/// </summary>
		public bool disabled { get { bool value; if (GetProperty(mHtmlElement, "disabled", out value)) { return value; } return mHtmlElement.disabled; } set { if (SetProperty(mHtmlElement, "disabled", value)) { return; } mHtmlElement.disabled = value; } }
		public IHTMLFormElement form { get { IHTMLFormElement value; if (GetProperty(mHtmlElement, "form", out value)) { return value; } return mHtmlElement.form; } }
	}

}
