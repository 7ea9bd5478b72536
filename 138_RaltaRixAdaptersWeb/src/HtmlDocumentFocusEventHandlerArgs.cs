/*
 * Carries the data for a focus event on an HTML document: how long the document stayed in focus,
 * its title, its URL and a key. The constructor fixes all four values, and read-only properties
 * expose them, so no handler that receives the instance can change what later handlers see.
 * Nothing is checked, so null strings and any duration pass through unchanged.
 */
using System;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Provides additional data for focus on HtmlDocument events
	/// </summary>
	public class HtmlDocumentFocusEventHandlerArgs : EventArgs
	{
		private readonly long mDuration;
		private readonly string mTitle;
		private readonly string mUrl;
		private readonly string mKey;
	
		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlDocumentFocusEventHandlerArgs"/> class.
		/// </summary>
		/// <param name="duration">The duration.</param>
		/// <param name="title">The title.</param>
		/// <param name="url">The URL.</param>
		/// <param name="key">The key.</param>
		public HtmlDocumentFocusEventHandlerArgs(long duration, string title, string url, string key) 
		{
			mTitle = title;
			mUrl = url;
			mDuration = duration;
			mKey = key;
		}
			
		/// <summary>
		/// The length of time, in milliseconds, that a particular document was in focus.
		/// </summary>
		public long Duration 
		{
			get { return mDuration;}
		}

		/// <summary>
		/// Gets the title.
		/// </summary>
		public string Title 
		{
			get { return mTitle; }
		}


		/// <summary>
		/// The URL for the Web page being browsed.
		/// </summary>
		public string Url 
		{
			get {return mUrl;}
		}

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
		public string Key 
		{
			get { return mKey; }
		}
	}
}
