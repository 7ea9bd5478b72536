/*
 * Base window that draws a 4-pixel border in the form's foreground colour around the client area,
 * then runs the normal paint.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix
{
	public class BaseForm : Form
	{
		#region Class Variable	
		private const int FORM_BORDER_WIDTH = 4;
		#endregion Class Variable

		#region Constructor
		public BaseForm(){}
		#endregion Constructor

		#region Methods
		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle rec = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
			e.Graphics.DrawRectangle(new Pen(ForeColor, FORM_BORDER_WIDTH), rec);

			base.OnPaint(e);
		}
		#endregion Methods
	}
}
