/*
 * Stores the width and color of one border side, which start as width 0 and black.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class BorderLine
	{
		private float mWidth;
		private Color mColor;

		public BorderLine()
		{
			mWidth = 0f;
			mColor = Color.Black;
		}

		public float Width
		{
			get { return mWidth; }
			set { mWidth = value; }
		}

		public Color Color
		{
			get { return mColor; }
			set { mColor = value; }
		}
	}

}
