/*
 * Holds one border line per cell side. The constructor gives each side its own BorderLine, so the
 * bulk setters can write all four sides without checking for null first.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class Border
	{
		private BorderLine mLeft;
		private BorderLine mTop;
		private BorderLine mRight;
		private BorderLine mBottom;

		public Border()
		{
			mLeft = new BorderLine(); 
			mTop = new BorderLine(); 
			mRight = new BorderLine(); 
			mBottom = new BorderLine();
		}

		public BorderLine Left
		{
			get { return mLeft; }
			set { mLeft = value; }
		}

		public BorderLine Top
		{
			get { return mTop; }
			set { mTop = value; }
		}

		public BorderLine Right
		{
			get { return mRight; }
			set { mRight = value; }
		}

		public BorderLine Bottom
		{
			get { return mBottom; }
			set { mBottom = value; }
		}

		/// <summary>
		/// Sets the width first and then the color. Both writes go into whichever BorderLine
		/// objects the sides hold at that moment. A line that was assigned to several sides, or
		/// shared with another Border, changes everywhere it is used, and a side set to null makes
		/// these calls throw.
		/// </summary>
		public void SetBorder(float width, Color color)
		{
			SetWidth(width);
			SetColor(color);
		}

		public void SetWidth(float width)
		{
			mLeft.Width = width; 
			mTop.Width = width; 
			mRight.Width = width; 
			mBottom.Width = width; 
		}

		public void SetColor(Color color)
		{
			mLeft.Color = color;
			mTop.Color = color;
			mRight.Color = color;
			mBottom.Color = color;
		}
	}
}
