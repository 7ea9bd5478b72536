using System;
using System.Drawing;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Carries the rectangle (image co-ordinates) an image mapper created, selected or deleted.
	/// </summary>
	public class RectangleEventArgs : EventArgs
	{
		public RectangleEventArgs(Rectangle rectangle)
		{
			Rectangle = rectangle;
		}

		public Rectangle Rectangle { get; }
	}
}
