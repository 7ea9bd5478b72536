using System;

namespace RaltaRix.Adapters.Windows
{
	public interface IControlHighlightingTopLevel
	{
        // Return the hwnd of the face plate when multi-process UWA is in play
		IntPtr Handle { get; }

		/// <summary>
		/// Bounds in screen coordinates, as the name states.
		/// </summary>
		System.Drawing.Rectangle ScreenRectangle { get; }

        void Activate();
	}
}
