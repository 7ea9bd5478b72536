/*
 * Declares the contracts the web adapters use to track and drive browser windows. IBrowserRegistry
 * holds browser targets and windows and looks windows up either by native window id or by handle.
 * IBrowserWindowFinder works purely in handles, and IBrowserWindowFinderProvider builds finders
 * with fixed tracing, caching and position options. The remaining interfaces cover HTML target
 * inspection, a form element target and event-list settings.
 */
using System;
using System.Collections.Generic;
using Torrovio.UIAutomation;
using RaltaRix.Design;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase
{
	/// <summary>
	/// Browsers and windows are handled differently: browsers go in through RegisterBrowser and
	/// come back only as DefaultBrowser, while windows have a register call and three read methods.
	/// </summary>
	public interface IBrowserRegistry
	{
		/// <summary>
		/// Accepts the same VirtualBrowserTarget type that DefaultBrowser exposes.
		/// </summary>
		void RegisterBrowser(VirtualBrowserTarget browserTarget);

		/// <summary>
		/// Only a getter is declared, so the default is chosen inside the implementation, not set
		/// by callers.
		/// </summary>
		VirtualBrowserTarget DefaultBrowser { get; }

		/// <summary>
		/// Takes an IBrowserWindow, whose NativeWindowId and Handle match the key types of the two
		/// GetBrowserWindow overloads.
		/// </summary>
		void RegisterBrowserWindow(IBrowserWindow browserWindow);

		/// <summary>
		/// The two overloads differ only in int versus nint. An int argument such as a
		/// NativeWindowId binds here, so a handle lookup must pass an nint.
		/// </summary>
		IBrowserWindow GetBrowserWindow(int nativeWindowId);
		/// <summary>
		/// Keyed by the same nint type that IBrowserWindow.Handle and
		/// IBrowserWindowFinder.FindBrowserWindow return.
		/// </summary>
		IBrowserWindow GetBrowserWindow(nint hwnd);

		/// <summary>
		/// Declared as a List, so callers get an indexable collection with Count.
		/// </summary>
		List<IBrowserWindow> GetBrowserWindows();
	}

	/// <summary>
	/// IComponent brings Site, the Disposed event and Dispose. In the click overloads the number of
	/// ints decides their meaning: one is a timeout in milliseconds, two are client x and y, and
	/// three are x, y and timeout. So PerformSynchronousClick(500) sets a 500 ms timeout, not an x
	/// of 500. Move and MoveAndResize take top before left, that is y before x, which is the
	/// reverse of the click overloads.
	/// </summary>
	public interface IBrowserWindow : IComponent, IDisposable
	{
		/// <summary>
		/// Gets or sets the full text for the browser window.
		/// </summary>
		string Text { get; set; }

		/// <summary>
		/// Gets or sets the enabled state of the browser window.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Gets a value indicating whether this object currently owns the focus.
		/// </summary>
		bool Focused { get; }

		/// <summary>
		/// Gets a value indicating whether the browser window is visible.
		/// </summary>
		bool Visible { get; }

		/// <summary>
		/// Gets the rectangle that represents the virtual screen space of this control
		/// </summary>
		Rectangle ScreenRectangle { get; }

		/// <summary>
		/// Returns the location of this window corresponding to the upper left of the screenrectangle
		/// </summary>
		Point Location { get; }

		/// <summary>
		/// Gives user interface focus to this member.
		/// </summary>
		void Activate();

		/// <summary>
		/// Gives keyboard focus to the browser window.
		/// </summary>
		void Focus();

		/// <summary>
		/// Hides the browser window.
		/// </summary>
		void Hide();

		/// <summary>
		/// Gets a screenshot of the browser window.
		/// </summary>
		/// <returns>Image that represents the screenshot taken</returns>
		Image GetScreenShot();

		/// <summary>
		/// Gets the browser window's text
		/// </summary>
		/// <returns>The text of the browser window</returns>
		string GetText(int bufferSize);

		/// <summary>
		/// Performs a left MouseClick on the browser window
		/// </summary>		
		void PerformClick();

		/// <summary>
		/// Performs a left MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		void PerformClick(int x, int y);

		/// <summary>
		/// Performs a synchronous left MouseClick on the browser window
		/// </summary>		
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousClick();

		/// <summary>
		/// Performs a synchronous left MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousClick(int x, int y);

		/// <summary>
		/// Performs a synchronous left MouseClick on the browser window
		/// </summary>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousClick(int timeout);

		/// <summary>
		/// Performs a synchronous left MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousClick(int x, int y, int timeout);

		/// <summary>
		/// Performs a left MouseDblClick on the browser window
		/// </summary>		
		void PerformDoubleClick();

		/// <summary>
		/// Performs a left MouseDblClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		void PerformDoubleClick(int x, int y);

		/// <summary>
		/// Performs a synchronous left MouseDblClick on the browser window
		/// </summary>		
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousDoubleClick();

		/// <summary>
		/// Performs a synchronous left MouseDblClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousDoubleClick(int x, int y);

		/// <summary>
		/// Performs a synchronous left MouseDblClick on the browser window
		/// </summary>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousDoubleClick(int timeout);

		/// <summary>
		/// Performs a synchronous left MouseDblClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousDoubleClick(int x, int y, int timeout);

		/// <summary>
		/// Performs a right MouseClick on the browser window
		/// </summary>		
		void PerformRightClick();

		/// <summary>
		/// Performs a right MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		void PerformRightClick(int x, int y);

		/// <summary>
		/// Performs a synchronous right MouseClick on the browser window
		/// </summary>		
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousRightClick();

		/// <summary>
		/// Performs a synchronous right MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousRightClick(int x, int y);

		/// <summary>
		/// Performs a synchronous right MouseClick on the browser window
		/// </summary>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousRightClick(int timeout);

		/// <summary>
		/// Performs a synchronous right MouseClick on the browser window
		/// </summary>
		/// <param name="x">The client x-coordinate where the click will occur</param>
		/// <param name="y">The client y-coordinate where the click will occur</param>
		/// <param name="timeout">The milliseconds to wait for the actual event signal</param>
		/// <returns>True if the event was signaled, false otherwise</returns>
		bool PerformSynchronousRightClick(int x, int y, int timeout);

		/// <summary>
		/// Sends the keystrokes represented in keys to the browser window,
		/// and optionally give that window focus first.
		/// </summary>
		/// <param name="keys">The set of keys to send to the given member</param>
		/// <param name="focus">True if the member should be given focus prior to sending the "keys", false otherwise</param>
		void SendKeys(string keys, bool focus);

		/// <summary>
		/// Shows the browser window.
		/// </summary>
		void Show();

		/// <summary>
		/// Occurs the member is clicked on with the mouse (left button).
		/// </summary>
		event EventHandler Click;

		/// <summary>
		/// Occurs before the click has been activated.
		/// </summary>
		event CancelEventHandler Clicking;

		/// <summary>
		/// Occurs when this member is double clicked on with the mouse (left button).
		/// </summary>
		event EventHandler DoubleClick;

		/// <summary>
		/// Occurs before the double-click has been activated.
		/// </summary>
		event CancelEventHandler DoubleClicking;

		/// <summary>
		/// Occurs when the enabled state of the object has changed.
		/// </summary>
		event EventHandler EnabledChanged;

		/// <summary>
		/// Occurs when the user interface has given focus to this member.
		/// </summary>
		event EventHandler GotFocus;

		/// <summary>
		/// Occurs when a keyboard key is pressed and the object owns focus.
		/// </summary>
		event System.Windows.Forms.KeyEventHandler KeyDown;

		/// <summary>
		/// Occurs when the object owns focuse and a keyboard key is physically pressed.
		/// </summary>
		event System.Windows.Forms.KeyPressEventHandler KeyPress;

		/// <summary>
		/// Occurs when the object owns focus and a keyboard key is released.
		/// </summary>
		event System.Windows.Forms.KeyEventHandler KeyUp;

		/// <summary>
		/// Occurs when this object has lost its focus.
		/// </summary>
		event EventHandler LostFocus;

		/// <summary>
		/// Occurs when the text of the browser window has been changed.
		/// </summary>
		event EventHandler TextChanged;

		/// <summary>
		/// Occurs when the member has been modified by the user.
		/// </summary>
		event EventHandler UserModified;

		/// <summary>
		/// Occurs when the visibility of the browser window has been changed.
		/// </summary>
		event EventHandler VisibleChanged;

		/// <summary>
		/// Occurs when the member is right-clicked on with the mouse.
		/// </summary>
		event EventHandler RightClick;

		/// <summary>
		/// Occurs before the right-click has been started.
		/// </summary>
		event CancelEventHandler RightClicking;

		/// <summary>
		/// Occurs when the member has become hidden.
		/// </summary>
		event EventHandler Hidden;

		/// <summary>
		/// Occurs when the member has become visible.
		/// </summary>
		event EventHandler Shown;

		/// <summary>
		/// Occurs when a mouse button op pressed while the object owns focus.
		/// </summary>
		event System.Windows.Forms.MouseEventHandler MouseDown;

		/// <summary>
		/// Occurs when this object owns focus and the mouse button is released.
		/// </summary>
		event System.Windows.Forms.MouseEventHandler MouseUp;

		/// <summary>
		/// Gets a value indicating whether the browser window is minimized.
		/// </summary>
		bool IsMinimized { get; }

		/// <summary>
		/// Gets a value indicating whether the browser window is maximized.
		/// </summary>
		bool IsMaximized { get; }

		/// <summary>
		/// Closes the browser window.
		/// </summary>
		void Close();

		/// <summary>
		/// Maximizes the browser window.
		/// </summary>
		void Maximize();

		/// <summary>
		/// Minimizes the browser window.
		/// </summary>
		void Minimize();

		/// <summary>
		/// Restores a minimized or maximized browser window.
		/// </summary>
		void Restore();

		/// <summary>
		/// Moves the browser window to a new location on the virtual screen.
		/// </summary>
		/// <param name="new_top">The new y-coordinate.</param>
		/// <param name="new_left">The new x-coordinate.</param>
		void Move(int new_top, int new_left);

		/// <summary>
		/// Resizes the browser window.
		/// </summary>
		/// <param name="new_width">The new width in pixels.</param>
		/// <param name="new_height">The new height in pixels.</param>
		void Resize(int new_width, int new_height);

		/// <summary>
		/// Moves the browser window to a new location on the virtual screen, and resizes the browser window.
		/// </summary>
		/// <param name="new_top">The new y-coordinate.</param>
		/// <param name="new_left">The new x-coordinate.</param>
		/// <param name="new_width">The new width in pixels.</param>
		/// <param name="new_height">The new height in pixels.</param>
		void MoveAndResize(int new_top, int new_left, int new_width, int new_height);

		/// <summary>
		/// Gets the form that is visually immediately below this form
		/// </summary>
		/// <returns>An IFormBaseTarget that represents the form below this form or null if none were found</returns>
		IFormBaseTarget GetFormBelow();

		/// <summary>
		/// Gets the form that is visually immediately above this form
		/// </summary>
		/// <returns>An IFormBaseTarget that represents the form above this form or null if none were found</returns>
		IFormBaseTarget GetFormAbove();

		/// <summary>
		/// Gets the form that is active.
		/// </summary>
		/// <returns>An IFormBaseTarget that represents the active form or null if none were found</returns>
		IFormBaseTarget GetActiveForm(ICloneableControl prototype);

		/// <summary>
		/// Occurs when this object is activated.
		/// </summary>
		event EventHandler Activated;

		/// <summary>
		/// Occurs before this object is closed.
		/// </summary>
		event CancelEventHandler Closing;

		/// <summary>
		/// Occurs when this member loses its activation.
		/// </summary>
		event EventHandler Deactivated;

		/// <summary>
		/// Occurs when the user interface has given this members top-level form focus.
		/// </summary>
		event EventHandler GotForeground;

		/// <summary>
		/// Occurs when the user interface has focus on another top-level form.
		/// </summary>
		event EventHandler LostForeground;

		/// <summary>
		/// Occurs when a form loses focus.
		/// </summary>
		event FormLostFocusEventHandler FormLostFocus;

		/// <summary>
		/// Gets the underlying Window handle.
		/// </summary>
		nint Handle { get; }

		/// <summary>
		/// Gets a value that indicatse if this window is on top in compare to other windows with the same parent.
		/// </summary>
		bool IsForeground { get; }

		/// <summary>
		/// Read-only like NativeWindowId and Handle. Of the three, only this one has no matching
		/// lookup in IBrowserRegistry.
		/// </summary>
		DateTime CreationDateTime { get; }
		/// <summary>
		/// An int id separate from Handle; it is the value type that
		/// IBrowserRegistry.GetBrowserWindow(int) takes.
		/// </summary>
		int NativeWindowId { get; }
	}

	/// <summary>
	/// Works on raw nint handles only. Its results share their type with
	/// IBrowserRegistry.GetBrowserWindow(nint), which turns a handle into an IBrowserWindow.
	/// </summary>
	public interface IBrowserWindowFinder
	{
		/// <summary>
		/// Returns a handle rather than a window object, so the result must be looked up before any
		/// IBrowserWindow member can be used.
		/// </summary>
		nint FindBrowserWindow(BrowserWindowDescriptor windowDescriptor);
		/// <summary>
		/// Returns a List of nint, the same handle type FindBrowserWindow returns for a single
		/// descriptor.
		/// </summary>
		List<nint> GetExistingBrowserWindows();
		/// <summary>
		/// Lets a caller check a handle from any source before treating it as a browser window.
		/// </summary>
		bool IsBrowserWindow(nint hwnd);
	}

	/// <summary>
	/// Finders are created on request, and each call passes its own trace callback and flags.
	/// </summary>
	public interface IBrowserWindowFinderProvider
	{
		/// <summary>
		/// useWindowCaching and ignoreWindowPosition are fixed when the finder is created.
		/// IBrowserWindowFinder's methods take no such options, so changing them needs a new
		/// finder.
		/// </summary>
		IBrowserWindowFinder GetBrowserWindowFinder(TraceDelegate traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition);
	}

	public interface ITargetInspector
	{
		/// <summary>
		/// The IEnumerable return type allows a lazily built sequence, so a caller that enumerates
		/// twice should materialize it first.
		/// </summary>
		IEnumerable<InspectionResult> InspectHtmlTarget(string value, bool includeBlankValues);
	}

	public interface IHtmlFormElementItem
	{
		/// <summary>
		/// The target type is an interface nested inside IHtmlTargets.
		/// </summary>
		IHtmlTargets.IHtmlFormElementTarget FormElement { get; }
	}

    /// <summary>
    /// The explicit public modifiers have the same effect as the default accessibility of interface
    /// members.
    /// </summary>
    public interface IHtmlEvent2
    {

        /// <summary>
        /// HtmlEvent2List is the same type whose parameters SetPropertyWithEventsHost fills with
        /// preset defaults by parameter name.
        /// </summary>
        public HtmlEvent2List EventsBefore { get; set; }

        public HtmlEvent2List EventsAfter { get; set; }

        /// <summary>
        /// A settable dictionary from Type to string arrays, so an implementer can replace it as a
        /// whole as well as edit single entries.
        /// </summary>
        public Dictionary<Type, string[]> HTMLEvents { get; set; }
    }
}
