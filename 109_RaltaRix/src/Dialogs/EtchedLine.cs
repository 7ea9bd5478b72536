using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Dialogs
{
    /// <summary>
    /// A control which draws an etched line along its top or bottom edge.
    /// </summary>
    public class EtchedLine : System.Windows.Forms.UserControl
    {
        #region Members

        private EtchEdge    mEdge;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// The dark line is drawn above the light one, and the two system colours together give the
        /// sunken etched look.
        /// </summary>
        private Color       mLightColor = System.Drawing.SystemColors.ControlLightLight;
        private Color       mDarkColor  = System.Drawing.SystemColors.ControlDark;
        #endregion

        #region Construction

        public EtchedLine()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Automatic resize redraw is turned off. OnResize calls Refresh instead, so the line
            // is repainted whenever the size changes.
            SetStyle(ControlStyles.ResizeRedraw, false);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			// 
			// EtchedLine
			// 
			this.Name = "EtchedLine";
		}
		#endregion

        #region Painting

        /// <summary>
        /// <see cref="System.Windows.Forms.Control.OnPaint"/>
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Brush lightBrush    = new SolidBrush( mLightColor );
            Brush darkBrush     = new SolidBrush( mDarkColor  );
            Pen lightPen        = new Pen(lightBrush, 1.0f);
            Pen darkPen         = new Pen(darkBrush, 1.0f);

            //Top or Bottom?
            if (this.Edge == EtchEdge.Top)
            {
                // Top edge: dark at row 0 and light at row 1. The control must be at least 2
                // pixels high to show both.
                e.Graphics.DrawLine( darkPen,  0, 0, Width, 0);
                e.Graphics.DrawLine( lightPen, 0, 1, Width, 1);
            }
            else if (this.Edge == EtchEdge.Bottom)
            {
                // Bottom edge: with Height 10, dark is drawn at row 8 and light at row 9, the last
                // visible row. Any other Edge value draws nothing.
                e.Graphics.DrawLine( darkPen,  0,                Height - 2, Width, Height - 2);
                e.Graphics.DrawLine( lightPen, 0,                Height - 1, Width, Height - 1);
            }
        }
        #endregion

        #region Event Overrides

        /// <summary>
        /// <see cref="System.Windows.Forms.Control.OnResize"/>
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Refresh invalidates and repaints at once, so the line follows the new Width and
            // Height immediately.
            this.Refresh();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The dark color of the etched line.
        /// </summary>
        [Category("Appearance")]
        private Color DarkColor
        {
            //Get.
            get { return this.mDarkColor; }

            //Set.
            set 
            {
                // A colour change repaints at once, so the next line reflects it.
                this.mDarkColor = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// The light color of the etched line.
        /// </summary>
        [Category("Appearance")]
        private Color LightColor
        {
            //Get.
            get { return this.mLightColor; }

            //Set.
            set 
            {
                this.mLightColor = value;
                this.Refresh();
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// The edge to render the etched line on.
        /// </summary>
        [Category("Appearance")]
        public EtchEdge Edge
        {
            //Get.
            get { return this.mEdge; }

            //Set.
            set 
            {
                // Changing the edge repaints at once, which erases the old line and draws the new
                // one.
                this.mEdge = value;
                this.Refresh();
            }
        }

        #endregion
    }
}
