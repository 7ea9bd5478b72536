/*
 * Carries a script error's description, URL and line number to handlers, with a Handled flag they
 * can set.
 */
namespace RaltaRix.Adapters.Web
{
	using System.ComponentModel;

	public class HtmlElementErrorEventArgs : System.EventArgs
	{
		private string mDesc;
		private bool mHandled;
		private int mLine;
		private System.Uri mUrl;
	
		#region Constructors
		public HtmlElementErrorEventArgs(string desc, string url, int line)
		{
			mDesc = desc;
			mLine = line;
			// The url must be an absolute URI string; System.Uri throws on null or an unparsable
			// value.
			mUrl = new System.Uri(url);
		}
		#endregion

		#region Properties
		public string Description
		{
			get { return mDesc; }
		}

		public bool Handled
		{
			get { return mHandled; }
			set { mHandled = value; }
		}

		public int Line
		{
			get { return mLine; }
		}

		public System.Uri Url
		{
			get { return mUrl; }
		}
		#endregion
	}
}
