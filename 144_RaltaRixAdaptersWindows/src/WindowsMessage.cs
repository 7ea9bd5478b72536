/*
 * Wraps a native message record received from a broker and exposes its window handle, message
 * number, raw parameter pointers, flags and result. The constructor stamps the receive time and
 * decodes the Alt, Ctrl and Shift flags into a Keys value once. Translated parameter objects are
 * kept apart from the raw pointers and can be supplied at construction or attached later through
 * the internal setters. The LResult and Cancel setters write into the stored record, which
 * internal code reads back through OSMSG.
 */
using System.Windows.Forms;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// 	<para>Utility class that wraps a Windows message structure.</para>
/// </summary>
public class WindowsMessage : IWindowsMessage
{
	#region Fields

	/// <summary>
	/// The stored record. The LResult and Cancel setters modify this field, and all other
	/// properties read from it.
	/// </summary>
	private BrokersInterop.OSMSG mMsg;
	private object? mWParam;
	private object? mLParam;
	private Keys mModifierKeys;
	private DateTime mReceived;

	#endregion

	#region Properties

	internal BrokersInterop.OSMSG OSMSG
	{
		get { return mMsg; }
	}

	internal WindowsMessage(BrokersInterop.OSMSG msg) : this(msg, null, null)
	{
	}

	internal WindowsMessage(BrokersInterop.OSMSG msg, object? wparam, object? lparam)
	{
		// Local time when this wrapper is built, not when the message was originally sent.
		mReceived = DateTime.Now;
		mMsg = msg;
		mWParam = wparam;
		mLParam = lparam;

		// Flags are OR-ed together, so a record with bCtrl and bShift set yields Keys.Control |
		// Keys.Shift.
		mModifierKeys = Keys.None;
		if (msg.bAlt)
			mModifierKeys |= Keys.Alt;

		if (msg.bCtrl)
			mModifierKeys |= Keys.Control;

		if (msg.bShift)
			mModifierKeys |= Keys.Shift;
	}

	/// <summary>
	/// Allows a translated wParam to be attached after the message has been wrapped.
	/// </summary>
	internal void SetWParam(object wparam)
	{
		mWParam = wparam;
	}

	internal void SetLParam(object lparam)
	{
		mLParam = lparam;
	}

	#region IWindowsMessage Members

	/// <summary>
	/// The window handle that the message was sent to.
	/// </summary>
	public IntPtr Hwnd
	{
		// Converts the record's IPC handle to a native IntPtr on every read.
		get { return mMsg.hWnd.ToIntPtr(); }
	}

	/// <summary> The modifier keys that were pressed at the time the message was sent.</summary>
	public Keys ModifierKeys
	{
		get { return mModifierKeys; }
	}

	/// <summary> The message</summary>
	public int Msg
	{
		get { return mMsg.uMsg; }
	}

	/// <summary> The message's IPC WParam IPC pointer. </summary>
	public IpcPointer WParamIpcPtr
	{
		get { return mMsg.wParam; }
	}

	/// <summary> The message's IPC LParam IPC pointer. </summary>
	public IpcPointer LParamIpcPtr
	{
		get { return mMsg.lParam; }
	}

	/// <summary> The message's WParam pointer as an <see cref="System.IntPtr"/>. </summary>
	public IntPtr WParamPtr
	{
		get { return mMsg.wParam.ToIntPtr(); }
	}

	/// <summary> The message's LParam pointer as an <see cref="System.IntPtr"/>.</summary>
	public IntPtr LParamPtr
	{
		get { return mMsg.lParam.ToIntPtr(); }
	}

	/// <summary> The message's LResult pointer as an <see cref="System.IntPtr"/> .</summary>
	/// <exclude/>
	public IntPtr LResult
	{
		get { return mMsg.lResult.ToIntPtr(); }
		// The IntPtr is wrapped in a new IpcPointer before it is stored back into the record.
		set { mMsg.lResult = new IpcPointer(value); }
	}

	/// <summary> Returns <b>true</b> if this message is an input message (sent from the user interface).</summary>
	public bool IsInput
	{
		get { return mMsg.bIsInput; }
	}

	/// <summary>Gets or sets a value of <see langword="false"/> to inform the broker that the originating application that the message should be cancelled.</summary>
	public bool Cancel
	{
		get { return mMsg.bCancel; }
		// Writes the flag into the stored record.
		set { mMsg.bCancel = value; }
	}

		/// <summary>
	/// The translated wparam
	/// </summary>
	public object? WParam
	{
		get { return mWParam; }
	}

	/// <summary>
	/// The translated lparam
	/// </summary>
	public object? LParam
	{
		get { return mLParam; }
	}

	/// <summary>
	/// The time the message was received
	/// </summary>
	public DateTime Received
	{
		get { return mReceived; }
	}

	#endregion
	#endregion


}
