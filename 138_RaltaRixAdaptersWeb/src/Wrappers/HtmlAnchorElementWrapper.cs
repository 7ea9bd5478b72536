/*
 * Implements IHTMLAnchorElement over another IHTMLAnchorElement, routing every member through the
 * BaseWrapper helpers so RPC_E_WRONG_THREAD cast failures are retried. Each getter, setter and
 * method first tries the helper and returns its result when it reports success. On false, meaning
 * reflection did not find the member or a different exception occurred, it repeats the operation
 * directly through the interface. In that case the result, or any exception, comes from the
 * wrapped element. protocolLong, mimeType and nameProp have only getters, which matches the
 * interface, since an implicit implementation must supply every accessor it declares.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers
{
	public class HtmlAnchorElementWrapper : BaseWrapper, IHTMLAnchorElement
	{
		/// <summary>
		/// Set only by the constructor; a null element makes every member throw a
		/// NullReferenceException at the GetType call inside the helpers.
		/// </summary>
		private IHTMLAnchorElement mHtmlElement;
		public HtmlAnchorElementWrapper(IHTMLAnchorElement element)
		{
			this.mHtmlElement = element;
		}

		/// <summary>
		/// On the success path focus is called once, through reflection; the direct interface call
		/// runs only after InvokeVoidMethod returns false.
		/// </summary>
		public void focus()
		{
			if (InvokeVoidMethod(mHtmlElement, "focus"))
			{
				return;
			}
			mHtmlElement.focus();
		}

		public void blur()
		{
			if (InvokeVoidMethod(mHtmlElement, "blur"))
			{
				return;
			}
			mHtmlElement.blur();
		}

		/// <summary>
		/// The name strings passed to the helpers must match the member names exactly, because
		/// Type.GetProperty matches case-sensitively; a mismatch logs a warning and every access
		/// falls back to the direct call.
		/// </summary>
		public string href
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "href", out value))
				{
					return value;
				}
				return mHtmlElement.href;
			}
			set
			{
				if (SetProperty(mHtmlElement, "href", value))
				{
					return;
				}
				// Runs only when SetProperty returned false; if SetProperty exhausted its retries
				// and then threw, the exception propagates and this assignment is skipped.
				mHtmlElement.href = value;
			}
		}

		public string target
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "target", out value))
				{
					return value;
				}
				return mHtmlElement.target;
			}
			set
			{
				if (SetProperty(mHtmlElement, "target", value))
				{
					return;
				}
				mHtmlElement.target = value;
			}
		}

		public string rel
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "rel", out value))
				{
					return value;
				}
				return mHtmlElement.rel;
			}
			set
			{
				if (SetProperty(mHtmlElement, "rel", value))
				{
					return;
				}
				mHtmlElement.rel = value;
			}
		}

		public string rev
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "rev", out value))
				{
					return value;
				}
				return mHtmlElement.rev;
			}
			set
			{
				if (SetProperty(mHtmlElement, "rev", value))
				{
					return;
				}
				mHtmlElement.rev = value;
			}
		}

		public string urn
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "urn", out value))
				{
					return value;
				}
				return mHtmlElement.urn;
			}
			set
			{
				if (SetProperty(mHtmlElement, "urn", value))
				{
					return;
				}
				mHtmlElement.urn = value;
			}
		}

		public string Methods
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "Methods", out value))
				{
					return value;
				}
				return mHtmlElement.Methods;
			}
			set
			{
				if (SetProperty(mHtmlElement, "Methods", value))
				{
					return;
				}
				mHtmlElement.Methods = value;
			}
		}

		public string name
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "name", out value))
				{
					return value;
				}
				return mHtmlElement.name;
			}
			set
			{
				if (SetProperty(mHtmlElement, "name", value))
				{
					return;
				}
				mHtmlElement.name = value;
			}
		}

		public string host
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "host", out value))
				{
					return value;
				}
				return mHtmlElement.host;
			}
			set
			{
				if (SetProperty(mHtmlElement, "host", value))
				{
					return;
				}
				mHtmlElement.host = value;
			}
		}

		public string hostname
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "hostname", out value))
				{
					return value;
				}
				return mHtmlElement.hostname;
			}
			set
			{
				if (SetProperty(mHtmlElement, "hostname", value))
				{
					return;
				}
				mHtmlElement.hostname = value;
			}
		}

		public string pathname
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "pathname", out value))
				{
					return value;
				}
				return mHtmlElement.pathname;
			}
			set
			{
				if (SetProperty(mHtmlElement, "pathname", value))
				{
					return;
				}
				mHtmlElement.pathname = value;
			}
		}

		public string port
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "port", out value))
				{
					return value;
				}
				return mHtmlElement.port;
			}
			set
			{
				if (SetProperty(mHtmlElement, "port", value))
				{
					return;
				}
				mHtmlElement.port = value;
			}
		}

		public string protocol
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "protocol", out value))
				{
					return value;
				}
				return mHtmlElement.protocol;
			}
			set
			{
				if (SetProperty(mHtmlElement, "protocol", value))
				{
					return;
				}
				mHtmlElement.protocol = value;
			}
		}

		public string search
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "search", out value))
				{
					return value;
				}
				return mHtmlElement.search;
			}
			set
			{
				if (SetProperty(mHtmlElement, "search", value))
				{
					return;
				}
				mHtmlElement.search = value;
			}
		}

		public string hash
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "hash", out value))
				{
					return value;
				}
				return mHtmlElement.hash;
			}
			set
			{
				if (SetProperty(mHtmlElement, "hash", value))
				{
					return;
				}
				mHtmlElement.hash = value;
			}
		}

		/// <summary>
		/// The event handler slots are typed object, so GetProperty&lt;object&gt; accepts whatever
		/// the property returns without any cast failure.
		/// </summary>
		public object onblur
		{
			get
			{
				object value;
				if (GetProperty(mHtmlElement, "onblur", out value))
				{
					return value;
				}
				return mHtmlElement.onblur;
			}
			set
			{
				if (SetProperty(mHtmlElement, "onblur", value))
				{
					return;
				}
				mHtmlElement.onblur = value;
			}
		}

		public object onfocus
		{
			get
			{
				object value;
				if (GetProperty(mHtmlElement, "onfocus", out value))
				{
					return value;
				}
				return mHtmlElement.onfocus;
			}
			set
			{
				if (SetProperty(mHtmlElement, "onfocus", value))
				{
					return;
				}
				mHtmlElement.onfocus = value;
			}
		}

		public string accessKey
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "accessKey", out value))
				{
					return value;
				}
				return mHtmlElement.accessKey;
			}
			set
			{
				if (SetProperty(mHtmlElement, "accessKey", value))
				{
					return;
				}
				mHtmlElement.accessKey = value;
			}
		}

		/// <summary>
		/// No setter is exposed here or declared by the interface, so only GetProperty is used.
		/// </summary>
		public string protocolLong
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "protocolLong", out value))
				{
					return value;
				}
				return mHtmlElement.protocolLong;
			}
		}
		public string mimeType
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "mimeType", out value))
				{
					return value;
				}
				return mHtmlElement.mimeType;
			}
		}

		public string nameProp
		{
			get
			{
				string value;
				if (GetProperty(mHtmlElement, "nameProp", out value))
				{
					return value;
				}
				return mHtmlElement.nameProp;
			}
		}

		/// <summary>
		/// The unboxing cast in GetProperty succeeds only when the boxed value is exactly short;
		/// any other type raises an InvalidCastException that is not retried, so the interface
		/// getter supplies the value.
		/// </summary>
		public short tabIndex
		{
			get
			{
				short value;
				if (GetProperty(mHtmlElement, "tabIndex", out value))
				{
					return value;
				}
				return mHtmlElement.tabIndex;
			}
			set
			{
				if (SetProperty(mHtmlElement, "tabIndex", value))
				{
					return;
				}
				mHtmlElement.tabIndex = value;
			}
		}
	}

}
