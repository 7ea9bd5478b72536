using System;
using System.Drawing;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Takes screen shots of targets that stand inside a window.
	/// </summary>
	public static class ScreenShotHelper
	{
		/// <summary>
		/// Copies the screen area of the window that holds a target; optionally outlines the target in it.
		/// </summary>
		/// <param name="containerHandle">Handle of the window that holds the target.</param>
		/// <param name="containerRectangle">Screen rectangle of that window.</param>
		/// <param name="target">The target.</param>
		/// <param name="drawRectangle">True to outline the target.</param>
		/// <returns>The image, or null if the window has no area on the screen.</returns>
		public static Image GetRaltaRixScreenShot(IntPtr containerHandle, Rectangle containerRectangle, IBasicControlTarget target, bool drawRectangle)
		{
			if (containerHandle == IntPtr.Zero || containerRectangle.Width <= 0 || containerRectangle.Height <= 0)
				return null;

			Bitmap bitmap = new Bitmap(containerRectangle.Width, containerRectangle.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.CopyFromScreen(containerRectangle.Location, Point.Empty, containerRectangle.Size);
				if (drawRectangle && target != null)
				{
					Rectangle rect = target.ScreenRectangle;
					rect.Offset(-containerRectangle.Left, -containerRectangle.Top);
					using (Pen pen = new Pen(Color.Red, 2))
						g.DrawRectangle(pen, rect.Left + 1, rect.Top + 1, rect.Width - 2, rect.Height - 2);
				}
			}
			return bitmap;
		}

		/// <summary>
		/// Copies the screen area of the window that holds a target; optionally outlines the target in it.
		/// </summary>
		/// <param name="container">The window that holds the target.</param>
		/// <param name="target">The target.</param>
		/// <param name="drawRectangle">True to outline the target.</param>
		/// <returns>The image, or null if there is no window or it has no area on the screen.</returns>
		public static Image GetRaltaRixScreenShot(IWindow container, IBasicControlTarget target, bool drawRectangle)
		{
			if (container == null)
				return null;
			return GetRaltaRixScreenShot(container.Handle, container.ScreenRectangle, target, drawRectangle);
		}
	}
}
