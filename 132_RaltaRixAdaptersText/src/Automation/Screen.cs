using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Automation
{
	/// <summary>
	/// A whole screen of the terminal application, known by its match rules (text at given places).
	/// The adapter attaches the first screen that matches the current screen, and keeps it while it
	/// matches; its regions and fields then read and write the screen.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.Form))]
	public class Screen : BaseScreen
	{
		[EventName("KeystrokeIntercepted")]
		protected static readonly object KeystrokeInterceptedEvent = new object();

		[EventName("CursorPositionChanged")]
		protected static readonly object CursorPositionChangedEvent = new object();

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event KeystrokeInterceptedEventHandler KeystrokeIntercepted
		{
			add { AddEventHandler(KeystrokeInterceptedEvent, value); }
			remove { RemoveEventHandler(KeystrokeInterceptedEvent, value); }
		}

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler CursorPositionChanged
		{
			add { AddEventHandler(CursorPositionChangedEvent, value); }
			remove { RemoveEventHandler(CursorPositionChangedEvent, value); }
		}

		/// <summary>The cursor position (1-based) on the screen.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int CursorPosition
		{
			get { return NativeScreen == null ? 0 : NativeScreen.GetCursorPosition(); }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void OnKeystrokeIntercepted(KeystrokeInterceptedEventArgs args)
		{
			FireEvent(KeystrokeInterceptedEvent, args);
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void OnCursorPositionChanged()
		{
			FireEvent(CursorPositionChangedEvent, EventArgs.Empty);
		}
	}
}
