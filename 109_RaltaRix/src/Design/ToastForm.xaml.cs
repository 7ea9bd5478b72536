/*
 * Shows one toast window at a time. It can close on its own or by a button, and can fade out
 * first. ShowToast closes any earlier toast, then builds, styles and shows a new one on the thread
 * chosen by SafeInvokeHelper. Once the window has loaded, it places itself inside a display area
 * and starts a polling thread. That thread counts the show time and then either closes the window
 * or fades its opacity to zero. The polling thread sends every window change through the
 * Dispatcher, and KillToast stops it through the shared mLifeThreadRunning flag.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using RaltaRix.Utils;
using System.Windows;

namespace RaltaRix.Design
{
	/// <summary>
	/// Interaction logic for ToastForm.xaml
	/// </summary>
	internal partial class ToastForm : System.Windows.Window
	{
		const int HORIZONTAL_MARGIN = 10;
		const int VERTICAL_MARGIN = 10;
		const int FADE_TIME_MILLISECONDS = 1000;
		const int DEFAULT_SCREEN_DPI = 96;

		/// <summary>
		/// The toast now on screen. ShowToast replaces it and ClearToast closes it.
		/// </summary>
		static ToastForm mCurrentToast;

		ToastHelper.ExitStyle mExitStyle;
		Thread mLifeThread;
		int mShowTimeMilliseconds;
		int mFadeTimeMilliseconds;
		/// <summary>
		/// Set true in the constructor and cleared by KillToast, so the polling loop ends within
		/// one 10 ms sleep.
		/// </summary>
		bool mLifeThreadRunning;
		/// <summary>
		/// Marks the start of the current phase: set on load for the show phase, then reset when
		/// fading begins.
		/// </summary>
		DateTime mStartTime;
		bool mFading;
        /// <summary>
        /// Null means the working area of the screen that holds the window. A given area is scaled
        /// the same way as that working area.
        /// </summary>
        Nullable<Rect> mDisplayArea;
		ToastHelper.Alignment mAlignment;

		private Screen CurrentScreen
		{
			get
			{
				System.Windows.Interop.WindowInteropHelper w = new System.Windows.Interop.WindowInteropHelper(this);
				return Screen.FromHandle(w.Handle);
			}
		}

		private ToastForm(string message)
		{
			InitializeComponent();
			mLifeThreadRunning = true;
			txtDisplay.Text = message;
		}

		/// <summary>
		/// The object initializer fills the private settings before StyleToast, SetIcon and Show.
		/// Timing starts only when the window loads, not here.
		/// </summary>
		public static void ShowToast(string message, int milliseconds, ToastHelper.ExitStyle exitStyle,
				ToastHelper.Icons icon, ToastHelper.Alignment alignment, ToastWindowStyle style, Nullable<Rect> displayArea)
		{
			ClearToast();

			SafeInvokeHelper.Invoke(SafeInvokeHelper.InvokeControl, (Action)(() => {
				mCurrentToast = new ToastForm(message)
				{
					mShowTimeMilliseconds = milliseconds,
					mFadeTimeMilliseconds = FADE_TIME_MILLISECONDS,
					mExitStyle = exitStyle,
					mAlignment = alignment,
					mDisplayArea = displayArea,
				};

				mCurrentToast.StyleToast(style);
				mCurrentToast.SetIcon(icon);
				mCurrentToast.Show();
			}), null);
		}

		public static void ClearToast()
		{
			if (mCurrentToast != null) SafeInvokeHelper.Invoke(SafeInvokeHelper.InvokeControl, (Action)(() => mCurrentToast.KillToast()), null);
		}

		private void StyleToast(ToastWindowStyle style)
		{
			// A null style keeps the colours the window already has.
			if (style == null) return;

			// Set the form color and the font color
			this.Background = new System.Windows.Media.SolidColorBrush(style.WpfBackground);
			btnClose.Foreground = new System.Windows.Media.SolidColorBrush(style.WpfForeground);
			txtDisplay.Foreground = new System.Windows.Media.SolidColorBrush(style.WpfForeground);
		}

		/// <summary>
		/// Determines how much to scale the wpf units as a result of the system 
		/// dpi visual scalability settings.
		/// </summary>
		/// <param name="xScale"></param>
		/// <param name="yScale"></param>
		private void GetScale(out double xScale, out double yScale)
		{
			// Each scale is 96 divided by the device DPI. At 144 DPI this gives 96/144 ≈ 0.667,
			// and at 96 DPI it gives 1.
			System.Windows.Interop.WindowInteropHelper w = new System.Windows.Interop.WindowInteropHelper(this);
			System.Drawing.Graphics g = Graphics.FromHwnd(w.Handle);
			xScale = (float)DEFAULT_SCREEN_DPI / g.DpiX;
			yScale = (float)DEFAULT_SCREEN_DPI / g.DpiY;
		}

		private void PositionToast()
		{
			Rect displayArea;
			if (mDisplayArea == null)
			{
				Screen current = CurrentScreen;
				displayArea = new Rect(current.WorkingArea.X, current.WorkingArea.Y, current.WorkingArea.Width, current.WorkingArea.Height);
			}
			else displayArea = mDisplayArea.Value;

            //Scale the area based on dpi settings.
            double xScale, yScale;
            GetScale(out xScale, out yScale);
            // Rect.Scale multiplies position and size alike. At 0.667, a 2880-pixel-wide area at X
            // 0 becomes 1920 wide.
            displayArea.Scale(xScale, yScale);

			//Calculate proper dimensions of form based on dpi
			double width = this.ActualWidth / xScale;
			double height = this.ActualHeight / yScale;

			// Set the left co-ordinate
			switch (mAlignment)
			{
				case ToastHelper.Alignment.BottomCenter:
				case ToastHelper.Alignment.TopCenter:
				case ToastHelper.Alignment.MiddleCenter:
					// Centres horizontally. With area Left 0 and Width 1920 and a width of 300,
					// Left = 0 + 960 − 150 = 810.
					this.Left = displayArea.Left + (displayArea.Width / 2) - (width / 2);
					break;
				case ToastHelper.Alignment.BottomRight:
				case ToastHelper.Alignment.TopRight:
				case ToastHelper.Alignment.MiddleRight:
					// Right-aligned with the margin: 1920 − 300 − 10 = 1610.
					this.Left = displayArea.Right - width - HORIZONTAL_MARGIN;
					break;
				case ToastHelper.Alignment.BottomLeft:
				case ToastHelper.Alignment.TopLeft:
				case ToastHelper.Alignment.MiddleLeft:
					this.Left = displayArea.Left + HORIZONTAL_MARGIN;
					break;
			}

			// Set the top co-ordinate
			switch (mAlignment)
			{
				case ToastHelper.Alignment.BottomRight:
				case ToastHelper.Alignment.BottomCenter:
				case ToastHelper.Alignment.BottomLeft:
					this.Top = displayArea.Bottom - height - VERTICAL_MARGIN;
					break;
				case ToastHelper.Alignment.MiddleRight:
				case ToastHelper.Alignment.MiddleCenter:
				case ToastHelper.Alignment.MiddleLeft:
					// Bottom minus half the height is the vertical middle of the area, so the
					// toast is centred on it.
					this.Top = displayArea.Bottom - (displayArea.Height / 2) - (height / 2);
					break;
				case ToastHelper.Alignment.TopRight:
				case ToastHelper.Alignment.TopCenter:
				case ToastHelper.Alignment.TopLeft:
					this.Top = displayArea.Top + VERTICAL_MARGIN;
					break;
			}
		}

		/// <summary>
		/// Placement needs ActualWidth, ActualHeight and a window handle, which exist once the
		/// window has loaded. The clock starts here so the show time counts from display.
		/// </summary>
		private void ToastForm_Loaded(object sender, RoutedEventArgs e)
		{
            // position the toast
			PositionToast();
            //Log window start time
			mStartTime = DateTime.Now;
            //Create thread for the life of the form
			mLifeThread = new Thread(new ThreadStart(LifeThread));
			mLifeThread.Start();
		}

		private void SetIcon(ToastHelper.Icons icon)
		{
			// All icons are hidden first so that exactly one is visible afterwards. Values not
			// listed fall through to Info.
			txtDisplay.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			imgInfo.Visibility = System.Windows.Visibility.Collapsed;
			imgWarning.Visibility = System.Windows.Visibility.Collapsed;
			imgError.Visibility = System.Windows.Visibility.Collapsed;

			switch (icon)
			{
				case ToastHelper.Icons.Error: 
                    imgError.Visibility = System.Windows.Visibility.Visible;
					break;
				case ToastHelper.Icons.Warning: 
                    imgWarning.Visibility = System.Windows.Visibility.Visible;
					break;
				case ToastHelper.Icons.Info: 
				default:
                    imgInfo.Visibility = System.Windows.Visibility.Visible;
					break;
			}
		}

		private void KillToast()
		{
			mLifeThreadRunning = false;
			// BeginInvoke queues the close without waiting, so callers on the window's own thread
			// do not block.
			this.Dispatcher.BeginInvoke((Action)this.Close);
		}

		private void LifeThread()
		{
			// Two phases: show until the show time has passed, then close at once for Vanish or
			// fade out over mFadeTimeMilliseconds. An OperationCanceledException ends the thread
			// without output.
			try
			{
				// Each pass measures elapsed time since mStartTime, clamped at zero, and then
				// sleeps 10 ms.
				while (mLifeThreadRunning)
				{
					// How far have we been fading?
					double currentMilliseconds = Math.Max(0, (DateTime.Now - mStartTime).TotalMilliseconds);

					// Are we fading, or should we start?
					if (mFading)
					{
						// Fading
						double newOpacity = Math.Max(0, 1 - (currentMilliseconds / mFadeTimeMilliseconds));

						// Are we finished?
						if (newOpacity == 0)
						{
							// Opacity falls linearly. With 1000 ms of fade, at 250 ms it is 1 −
							// 0.25 = 0.75, and from 1000 ms it is 0, which closes the window.
							this.Dispatcher.Invoke((Action)this.Close);
							return;
						}
						else
							this.Dispatcher.Invoke((Action)(() => { this.Opacity = newOpacity; }));
					}
					else if (mShowTimeMilliseconds - currentMilliseconds <= 0)
					{
						// Done?
						if (mExitStyle == ToastHelper.ExitStyle.Vanish)
						{
							// Done
							this.Dispatcher.Invoke((Action)this.Close);
							// Dispatcher.Invoke waits until the window has closed before this
							// thread returns.
							return;
						}

						// Begin fading
						mStartTime = DateTime.Now;
						// The fade is timed from the reset start time. With 3000 ms of show time,
						// the fade runs from about 3000 to 4000 ms after load.
						mFading = true;
					}

					// Suspend the thread ever so slightly (so we can kill the thread, but not eat all the CPU cycles)
					System.Threading.Thread.Sleep(10);
				}
			}
			catch (OperationCanceledException)
			{
				// Probably a kill command, fail silently
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
            KillToast();
		}
	}
}
