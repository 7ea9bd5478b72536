/*
 * Carries a newly created window's handle along with how it is to be handled: whether it is
 * reparented or linked, its link text, and whether it can be resized. Handlers receive these
 * arguments with WindowAccepted set to true and may set it to false to reject the window. Every
 * other value is fixed at construction.
 */
using System;

namespace RaltaRix.Services
{
	/// <summary>
	/// Provides the handle and creation directive for a newly created window.
	/// </summary>
	/// <remarks>By default the window is processed per the directive. A client may set the
	/// <see cref="WindowAccepted"/> flag to <c>false</c> to instruct RaltaRix not to process the window.</remarks>
	public class WindowCreatedEventArgs : WindowNotificationEventArgs
	{
		/// <summary>
		/// Starts as true, so a window is processed unless a handler opts out.
		/// </summary>
		private bool mWindowAccepted = true;
		private bool mReparentWindow = true;
		private string mLinkText;
		/// <summary>
		/// Stays false when the three-argument constructor is used.
		/// </summary>
		private bool mIsWindowResizable;

		public WindowCreatedEventArgs(IntPtr windowHandle, bool reparentWindow, string linkText): base(windowHandle)
		{
			this.mReparentWindow = reparentWindow;
			// linkText is stored without any check, so LinkText can return null.
			this.mLinkText = linkText;
		}
		
		public WindowCreatedEventArgs(IntPtr windowHandle, bool reparentWindow, string linkText, bool isWindowRezisable) : base(windowHandle)
		{
			this.mReparentWindow = reparentWindow;
			this.mLinkText = linkText;
			// The only place the resizable flag is set; nothing changes it afterwards.
			this.mIsWindowResizable = isWindowRezisable;
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether the Connector should process the newly
		/// desktop window created.
		/// </summary>
		/// <remarks>This flag is <c>true</c> by default. Processing consists of reparenting or linking per the settings the client
		/// used when instructing the Connector to listen for new windows.</remarks>
		public bool WindowAccepted
		{
			get
			{
				return mWindowAccepted;
			}
			set
			{
				mWindowAccepted = value;
			}
		}
		
		/// <summary>
		/// Specifies whether the window is being reparented for target object access or being linked
		/// and owned by an application.
		/// </summary>
		/// <remarks>A value of <c>true</c> means reparent, while <c>false</c> means link.</remarks>
		public bool ReparentWindow
		{
			get
			{
				return mReparentWindow;
			}
		}
		
		/// <summary>
		/// Gets the link text being associated with this window.
		/// </summary>
		public string LinkText
		{
			get
			{
				return mLinkText;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the window is resizable.
		/// </summary>
		public bool IsWindowResizable
		{
			get
			{
				return mIsWindowResizable;
			}
		}
	}
}
