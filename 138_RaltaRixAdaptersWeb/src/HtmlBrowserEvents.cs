using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web
{
	/// <summary>Raised when a document of the browser reaches its ready state of "Completed".</summary>
	public delegate void DocumentCompletedEventHandler(object sender, DocumentCompletedEventArgs e);

	/// <summary>Raised when the browser has navigated to a new page.</summary>
	public delegate void NavigatedEventHandler(object sender, NavigatedEventArgs e);

	/// <summary>Raised before the browser navigates; the navigation can be canceled.</summary>
	public delegate void NavigatingEventHandler(object sender, NavigatingEventArgs e);

	/// <summary>Raised when a navigation stops on an error.</summary>
	public delegate void NavigationErrorEventHandler(object sender, NavigationErrorEventArgs e);

	/// <summary>The url of the document that completed.</summary>
	public class DocumentCompletedEventArgs : EventArgs
	{
		public DocumentCompletedEventArgs(Uri url) { Url = url; }
		public Uri Url { get; private set; }
	}

	/// <summary>The url the browser navigated to.</summary>
	public class NavigatedEventArgs : EventArgs
	{
		public NavigatedEventArgs(Uri url) { Url = url; }
		public Uri Url { get; private set; }
	}

	/// <summary>The url and target frame of a navigation about to happen.</summary>
	public class NavigatingEventArgs : CancelEventArgs
	{
		public NavigatingEventArgs(Uri url, string targetFrameName) { Url = url; TargetFrameName = targetFrameName; }
		public Uri Url { get; private set; }
		public string TargetFrameName { get; private set; }
	}

	/// <summary>The url, frame and status code of a navigation that failed.</summary>
	public class NavigationErrorEventArgs : CancelEventArgs
	{
		public NavigationErrorEventArgs(Uri url, string frame, int statusCode) { Url = url; Frame = frame; StatusCode = statusCode; }
		public Uri Url { get; private set; }
		public string Frame { get; private set; }
		public int StatusCode { get; private set; }
	}

	/// <summary>The encryption level of the page the browser shows (IE's secure lock icon).</summary>
	public enum EncryptionLevel
	{
		Insecure = 0,
		Mixed = 1,
		Unknown = 2,
		Bit40 = 3,
		Bit56 = 4,
		Fortezza = 5,
		Bit128 = 6,
	}
}
