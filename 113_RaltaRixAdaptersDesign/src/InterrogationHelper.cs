/*
 * Maps points between a window's client area and the screen, and draws a highlight frame by
 * inverting four HIGHLIGHT_SIZE-pixel strips through the window DC; every Invert overload ends in
 * the RECT version. Inverting the same rectangle again restores the pixels, erasing the frame.
 */
using System;
using System.Drawing;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Design;

public class InterrogationHelper
{
	/// <summary>
	/// Frame thickness in pixels.
	/// </summary>
	private const int HIGHLIGHT_SIZE = 3;

	public static Point PointToScreen(nint hwnd, Point pt) {
			var valret = pt;
			// A zero handle stands for the screen.
			User.MapWindowPoints(hwnd, IntPtr.Zero, ref valret, 1);
			return valret;
		}

	public static Point PointToClient(nint hwnd, Point pt) {
			var valret = pt;
			User.MapWindowPoints(IntPtr.Zero, hwnd, ref valret, 1);
			return valret;
		}

	public static void Invert(nint hwnd) {
			var rect = new RECT();
			User.GetWindowRect(hwnd, ref rect);
			// The window DC starts at the window's corner, so screen (100,50,400,250) becomes
			// (0,0,300,200).
			rect.Right -= rect.Left;
			rect.Bottom -= rect.Top;
			rect.Left = 0;
			rect.Top = 0;

			Invert(hwnd, rect);
		}
	public static void Invert(nint hwnd, Rectangle rect) {
			Invert(hwnd, RectangleToRect(rect));
		}
	protected static void Invert(nint hwnd, RECT rect) {
			RECT bl = new RECT();
			nint hDC = IntPtr.Zero;
			try {
				hDC = User.GetWindowDC(hwnd);

				// Top line
				bl.Left = rect.Left;
				bl.Top = rect.Top;
				bl.Right = rect.Right;
				bl.Bottom = rect.Top + HIGHLIGHT_SIZE;
				User.InvertRect(hDC, ref bl);

				// Left line
				bl.Left = rect.Left;
				// Side strips skip the corners so no pixel is inverted twice and cancelled.
				bl.Top = rect.Top + HIGHLIGHT_SIZE;
				bl.Right = rect.Left + HIGHLIGHT_SIZE;
				bl.Bottom = rect.Bottom - HIGHLIGHT_SIZE;
				User.InvertRect(hDC, ref bl);

				// Right line
				bl.Left = rect.Right - HIGHLIGHT_SIZE;
				bl.Top = rect.Top + HIGHLIGHT_SIZE;
				bl.Right = rect.Right;
				bl.Bottom = rect.Bottom - HIGHLIGHT_SIZE;
				User.InvertRect(hDC, ref bl);

				// Bottom line
				bl.Left = rect.Left;
				bl.Top = rect.Bottom - HIGHLIGHT_SIZE;
				bl.Right = rect.Right;
				bl.Bottom = rect.Bottom;
				User.InvertRect(hDC, ref bl);
			}
			finally {
				// Released in finally even if drawing throws.
				User.ReleaseDC(hwnd, hDC);
			}
		}

	protected static RECT RectangleToRect(Rectangle rectangle) {
			return new RECT {
				Left = rectangle.Left,
				Top = rectangle.Top,
				Right = rectangle.Right,
				Bottom = rectangle.Bottom
			};
		}
}
