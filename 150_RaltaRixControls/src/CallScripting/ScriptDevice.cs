/*
 * A borderless form shows a read-only script text box over a skin bitmap loaded from an embedded
 * zip package, in one of two layouts. Initialize stores the chosen style, resizes the form and
 * text box for it, and reads the matching .bmp part out of the .zip resource as the background.
 * The stored style then drives mouse handling: a left click inside that style's fixed rectangle
 * hides the form, and any other left click starts a window drag. Lime is the transparency key, so
 * Lime areas are see-through.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;   // DLLImport


namespace RaltaRix.Controls.CallScripting
{
	public enum DisplayStyle
	{
		Popup = 1,
		Device = 2
	}
	
	public class ScriptDevice : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays Popup until Initialize sets it; MouseDown reads it to choose which rectangle hides
		/// the form.
		/// </summary>
		private DisplayStyle mWindowStyle = DisplayStyle.Popup;
		public const int WM_NCLBUTTONDOWN = 0xA1;
		public const int HTCAPTION = 0x0002;

        [DllImport("User32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
		public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		public string Script
		{
			get
			{
				return this.rtbScript.Text;
			}
			set
			{
				this.rtbScript.Text = value;
			}
		}
		
		public System.Windows.Forms.RichTextBox ScriptBox
		{
			get
			{
				return this.rtbScript;
			}
		}

		private System.Windows.Forms.RichTextBox rtbScript;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ScriptDevice()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ScriptDevice ) );
			this.rtbScript = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// rtbScript
			// 
			this.rtbScript.BackColor = System.Drawing.Color.YellowGreen;
			this.rtbScript.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.rtbScript.Location = new System.Drawing.Point( 20, 19 );
			this.rtbScript.Name = "rtbScript";
			this.rtbScript.ReadOnly = true;
			this.rtbScript.Size = new System.Drawing.Size(289, 159);
			this.rtbScript.TabIndex = 0;
			this.rtbScript.Text = "";
			// 
			// ScriptDevice
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(328, 197);
			this.Controls.Add(this.rtbScript);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ( ( System.Drawing.Icon ) ( resources.GetObject( "$this.Icon" ) ) );
			this.Name = "ScriptDevice";
			this.Text = "CallScript";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.MouseDown += new System.Windows.Forms.MouseEventHandler( this.ScriptDevice_MouseDown );
			this.ResumeLayout( false );
		}
		#endregion
		
		private void ScriptDevice_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// Coordinates are client pixels, so in Popup style a left click at (270, 10) falls
				// inside 259–299 by 4–17 and hides the form instead of dragging it.
				if(this.mWindowStyle == DisplayStyle.Popup && e.X >= 259 && e.X <= 299 && e.Y >= 4 && e.Y <= 17)
				{
					// Close the popup.
					this.Hide();
				}
				else if(this.mWindowStyle == DisplayStyle.Device && e.X >= 247 && e.X <= 286 && e.Y >= 13 && e.Y <= 27)
				{
					// Close the popup.
					this.Hide();
				}
				else
				{
					// Move the form.
					ScriptDevice.ReleaseCapture();
					// Releasing capture and then sending a non-client left press with HTCAPTION
					// makes Windows treat the click as one on a title bar, so it moves the
					// borderless form.
					ScriptDevice.SendMessage(this.Handle, ScriptDevice.WM_NCLBUTTONDOWN, ScriptDevice.HTCAPTION, 0);
				}
			}
		}
		
		public void Initialize(IServiceProvider serviceProvider, DisplayStyle style)
		{
			Assembly thisExe = this.GetType().Assembly;

			this.mWindowStyle = style;
			string fileName;
			if(style == DisplayStyle.Device)
			{
				fileName = "ScriptDevice2.zip";
				this.Size = new System.Drawing.Size (328,473);
				this.rtbScript.Location = new System.Drawing.Point(41,40);
				this.rtbScript.Size = new Size(245,324);				
			}
			else
			{
				fileName = "ScriptDevice.zip";		
				this.Size = new System.Drawing.Size (328,197);
				this.rtbScript.Location = new System.Drawing.Point(20,19);
				this.rtbScript.Size = new Size(289,159);
			}
				
			// The resource name is the runtime type's namespace plus the file name, e.g.
			// RaltaRix.Controls.CallScripting.ScriptDevice2.zip, looked up in the runtime type's
			// assembly.
			Stream packageStream = thisExe.GetManifestResourceStream(this.GetType().Namespace + "." + fileName);
			using(Package pkg = Package.Open(packageStream,FileMode.Open,FileAccess.Read))
			{
				// find the bitmap
				PackagePart bitmapPart = pkg.GetPart(PackUriHelper.CreatePartUri(new Uri(Path.ChangeExtension(fileName,".bmp"), UriKind.Relative)));
				if(bitmapPart != null)
				{
					// A copy keeps no hold on the part's stream, which closes with the package.
					using(Stream bitmapStream = bitmapPart.GetStream())
					using(Bitmap image = new Bitmap(bitmapStream))
					{
						this.BackgroundImage = new Bitmap(image);
					}
				}		
			}
		}
		
		public delegate void ShowDevice();
		
		public void ShowForm ()
		{
			// Invoke runs Show on the thread that owns the form's handle and blocks until it
			// returns, so worker threads can call this.
			this.Invoke(new ShowDevice(this.Show));
		} // End Function.


	} // End class ScriptDevice.
} // End namespace.
