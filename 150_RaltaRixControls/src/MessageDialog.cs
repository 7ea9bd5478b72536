/*
 * Shows a Win32 message box through user32 MessageBoxEx instead of the WinForms MessageBox. The
 * instance Show overloads fall through to the three-argument one, filling a missing message and
 * caption from the Message and Caption properties. That overload builds the style flags by OR-ing
 * Buttons, Icon, DefaultButton and, when TopMost is on, the topmost and system-modal flags. The
 * static overloads take every setting as arguments and always add those two flags. The returned
 * button code is cast straight to DialogResult.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Exceptions;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Custom class to display a message box.  
	/// </summary>
	[DefaultConnectableMember("Show", MemberTypes.Method)]
	[StartingMember("Show", MemberTypes.Method)]
	[ToolboxBitmap(typeof(MessageDialog), "MessageDialog.bmp")]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]  
	public class MessageDialog : Component , IAssemblyReferenceProvider
	{
		/// <summary>
		/// Created by InitializeComponent and disposed in Dispose.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Left at zero, which is MessageBoxButtons.OK, the property's declared default;
		/// mDefaultButton likewise starts as Button1.
		/// </summary>
		private MessageBoxButtons mButtons ;
		/// <summary>
		/// Starts with the Information icon and caption; mTopMost starts true, so Show adds the
		/// topmost flags unless it is turned off.
		/// </summary>
		private MsgBoxIcon mIcon = MsgBoxIcon.Information;
		private string mCaption = "Information";
		private MessageBoxDefaultButton mDefaultButton;
		private bool mTopMost = true;
		private string mMessage;
		#region Win32 Enumerations and Classes
		/// <summary>
		/// CharSet.Auto with LPTStr passes strings in the platform's native width; the int returned
		/// is the code of the pressed button, as listed in MBReturn.
		/// </summary>
		[DllImport("user32.dll", CharSet=CharSet.Auto) ]
		private static extern int MessageBoxEx(IntPtr hWnd, [MarshalAs(UnmanagedType.LPTStr)] string Message, 
			[MarshalAs(UnmanagedType.LPTStr)] string Header, uint Type, ushort LanguageID);

		/// <summary>
		/// Values line up with MessageBoxIcon (Error 16, Question 32, Warning 48, Information 64),
		/// so the static Show can cast one to the other and either can be OR-ed into the style.
		/// </summary>
		public enum MsgBoxIcon
		{
			None = 0x00000000,
			//'mb 00

			Error = 0x00000010,
			//'mb 16

			Question = 0x00000020,
			//'mb 32

			Exclamation = 0x00000030,
			//'mb 48

			Information = 0x00000040
			//'mb 64
		}

		/// <summary>
		/// Win32 button-set flags; they share their values with MessageBoxButtons, which is what
		/// lets Show cast Buttons to uint directly.
		/// </summary>
		public class MBButton
		{
			// choose what your message box should display.  These options are meant to be bitwise or'ed with the delegated //
			// options below.
			public const uint MB_OK = 0x00000000;
			public const uint MB_OKCANCEL = 0x00000001;
			public const uint MB_ABORTRETRYCANCEL = 0x00000002;
			public const uint MB_YESNOCANCEL = 0x00000003;
			public const uint MB_YESNO = 0x00000004;
			public const uint MB_RETRYCANCEL = 0x00000005;
			public const uint MB_CANCELTRYCONTINUE = 0x00000006;
			public const uint MB_HELP = 0x00004000; //Help Button
		}

		public class MBIcon
		{
			public const uint MB_ICONHAND = 0x00000010;
			public const uint MB_ICONQUESTION = 0x00000020;
			public const uint MB_ICONEXCLAMATION =  0x00000030;
			public const uint MB_ICONASTERISK =     0x00000040;
			public const uint MB_USERICON =         0x00000080;
			public const uint MB_ICONWARNING =      MB_ICONEXCLAMATION;
			public const uint MB_ICONERROR =        MB_ICONHAND;
			public const uint MB_ICONINFORMATION =  MB_ICONASTERISK;
			public const uint MB_ICONSTOP =         MB_ICONHAND;

		}



		/// <summary>
		/// Default-button flags matching MessageBoxDefaultButton values (Button2 is 0x100), so
		/// DefaultButton is OR-ed in unchanged.
		/// </summary>
		public class MBDefButton
		{
			public const uint MB_DEFBUTTON1 = 0x00000000;
			public const uint MB_DEFBUTTON2 = 0x00000100;
			public const uint MB_DEFBUTTON3 =  0x00000200;
			public const uint MB_DEFBUTTON4 = 0x00000300;
		}

		public class MBModal
		{
			public const uint MB_APPLMODAL =  0x00000000;
			public const uint MB_SYSTEMMODAL =  0x00001000;
			public const uint MB_TASKMODAL =  0x00002000;

		}

		/// <summary>
		/// Extra style flags; of these, Show uses only MB_TOPMOST.
		/// </summary>
		public class MBSpecial
		{
			public const uint MB_SETFOREGROUND =  0x00010000;
			public const uint MB_DEFAULT_DESKTOP_ONLY =  0x00020000;
			public const uint MB_SERVICE_NOTIFICATION_NT3x = 0x00040000;
			public const uint MB_TOPMOST = 0x00040000;
			public const uint MB_RIGHT =  0x00080000;
			public const uint MB_RTLEADING =  0x00100000;
			public const uint MB_SERVICE_NOTIFICATION = 0x00200000;
		}

		/// <summary>
		/// IDOK through IDNO have the same numbers as DialogResult OK through No, so the cast in
		/// Show maps, for example, IDYES 6 to DialogResult.Yes.
		/// </summary>
		public enum MBReturn : int
		{
			IDOK = 1,
			IDCANCEL = 2,
			IDABORT = 3,
			IDRETRY = 4,
			IDIGNORE = 5,
			IDYES = 6,
			IDNO = 7,
			IDCLOSE = 8,
			IDHELP = 9,
			IDTRYAGAIN = 10,
			IDCONTINUE = 11,
			IDTIMEOUT = 32000
		}

		#endregion

		#region Constructors
		/// <summary>
		///   Required designer variable.
		/// </summary>
		public MessageDialog(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			// Runs after registration with the container, which will dispose this component along
			// with its other members.
			InitializeComponent();
		}
		public MessageDialog()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}
		
		#endregion

		#region Class Generated Code Blocks
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only an explicit Dispose releases the components container; the base call runs in
			// both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Properties
		[Category("Appearance")]
			[Description("Buttons to display on dialog window.")]
			[DefaultValue(MessageBoxButtons.OK)]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public MessageBoxButtons Buttons
		{
			get
			{
				return mButtons;
			}
			set
			{
				mButtons = value;
			}
		}
		
		[Category("Appearance")]
			[Description("Icon to display on dialog window.")]
			[DefaultValue(MsgBoxIcon.Information)]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public MsgBoxIcon Icon
		{
			get
			{
				return mIcon;
			}
			set
			{
				mIcon = value;
			}
		}
		[Category("Appearance")]
			[Description("Indicates which button is the default button.")]
			[DefaultValue(MessageBoxDefaultButton.Button1)]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public MessageBoxDefaultButton DefaultButton
		{
			get
			{
				return mDefaultButton;
			}
			set
			{
				mDefaultButton = value;
			}
		}
		
		[Category("Appearance")]
			[Description("Text to appear in title bar of dialog window.")]
			[DefaultValue("")]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public string Caption
		{
			get
			{
				return mCaption;
			}
			set
			{
				mCaption = value;
			}
		}
		
		[Category("Data")]
			[Description("Message text of dialog window.")]
			[DefaultValue("")]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public string Message
		{
			get
			{
				return mMessage;
			}
			set
			{
				mMessage = value;
			}
		}
		
		[Category("Behavior")]
			[Description("Indicates whether dialog shows on top of all application windows.")]
			[DefaultValue(true)]
			[MemberVisibility(MemberVisibilityLevel.Public)]
			public bool TopMost
		{
			get
			{
				return mTopMost;
			}
			set
			{
				mTopMost = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Shows dialog window.
		/// </summary>
		/// <returns>Click result of dialog window.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public DialogResult Show()
		{
			// Shows the stored Message with the stored Caption and style settings.
			return Show(mMessage);
		}
		/// <summary>
		/// Shows dialog window.
		/// </summary>
		/// <param name="message">Text to place in dialog window.</param>
		/// <returns>Click result of dialog window.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public DialogResult Show(string message)
		{
			return Show(message, mCaption);
		}
		/// <summary>
		/// Show dialog window.
		/// </summary>
		/// <param name="message">Message text of dialog.</param>
		/// <param name="caption">Caption text of dialog window.</param>
		/// <returns>Click result of dialog window.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public DialogResult Show(string message, string caption)
		{
			return Show(message, caption, null);
		}
		/// <summary>
		/// Show dialog window.
		/// </summary>
		/// <param name="message">Message text of dialog.</param>
		/// <param name="caption">Caption text of dialog window.</param>
		/// <param name="owner">Owner of dialog window.</param>
		/// <returns>Click result of dialog window.</returns>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public DialogResult Show(string message, string caption,  IWin32Window owner)
		{
			// Zero leaves the box application-modal, because MB_APPLMODAL is zero, and not
			// topmost; TopMost adds MB_TOPMOST together with MB_SYSTEMMODAL.
			uint topMost = 0;
			if (mTopMost)
			{
				topMost = MBSpecial.MB_TOPMOST | MBModal.MB_SYSTEMMODAL;
			}

			// A null message or caption falls back to the Message or Caption property; empty
			// strings are shown as given.
			if (message == null)
			{
				message = mMessage;
			}
			if (caption == null)
			{
				caption = mCaption;
			}
			// Example: Buttons YesNo (4), Icon Question (0x20), DefaultButton Button2 (0x100) and
			// TopMost (0x41000) give 4 | 0x20 | 0x100 | 0x41000 = 0x41124.
			return (DialogResult)MessageBoxEx(IntPtr.Zero, message, caption,(uint) mButtons | (uint) mIcon |(uint) mDefaultButton | topMost , 0 );
		}

		/// <summary>
		/// Accepts the WinForms MessageBoxIcon and relies on its numbers matching MsgBoxIcon for
		/// the cast.
		/// </summary>
		public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			return Show(message, caption, buttons, (MsgBoxIcon)icon, defaultButton);
		}
		
		public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MsgBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			// Unlike the instance overloads, these always make the box topmost and system-modal.
			uint topMost = MBModal.MB_SYSTEMMODAL | MBSpecial.MB_TOPMOST;

			return (DialogResult)MessageBoxEx(IntPtr.Zero, message, caption,(uint) buttons | (uint) icon |(uint) defaultButton | topMost , 0 );
		}
		#endregion

		#region IAssemblyReferenceProvider Members
		/// <summary>
		/// Reports the assembly that defines the WinForms types used by this component's public
		/// properties and results.
		/// </summary>
		AssemblyName[] IAssemblyReferenceProvider.GetReferencedAssemblies()
		{
			return new AssemblyName[] { typeof(MessageBoxDefaultButton).Assembly.GetName() };
		}
		#endregion
	}
}
