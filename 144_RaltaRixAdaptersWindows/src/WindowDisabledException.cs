/*
 * Exception signalling that a window is disabled, with a message built from the window handle or
 * supplied by the caller. Every constructor ends in the (message, inner) overload, which hands
 * both to BaseApplicationException; the parameterless form passes null for both, and the handle
 * form fills MESSAGE and leaves inner null.
 */
using System;

using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// Represents that a window is disabled and can not be accessed
/// </summary>
[Serializable]
public class WindowDisabledException : BaseApplicationException
{

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="WindowDisabledException"/> class.
	/// </summary>
	public WindowDisabledException() : this(null, null)
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowDisabledException"/> class.
	/// </summary>
	/// <param name="hwnd">The hwnd.</param>
	public WindowDisabledException(nint hwnd) : this(String.Format(MESSAGE, ((IntPtr)hwnd).ToInt32()))
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="WindowDisabledException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	public WindowDisabledException(String message) : this(message, null)
	{
	}
	/// <summary>
	/// Initializes a new instance of the <see cref="WindowDisabledException"/> class.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="inner">The inner.</param>
	public WindowDisabledException(String message, Exception inner) : base(message, inner)
	{
	}
	#endregion

	#region Fields
	/// <summary>
	/// X8 prints the handle as eight upper-case hex digits, zero-padded: a handle of 6699 (0x1A2B)
	/// gives 00001A2B.
	/// </summary>
	private const String MESSAGE = "The window {0:X8} is disabled. This may be due to a modal dialog.";
	#endregion
}
