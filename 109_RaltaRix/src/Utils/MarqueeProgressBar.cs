/*
 * Draws an indeterminate progress marquee: five small green segments that slide left to right
 * across a bordered white strip and wrap around. A thread-pool timer fires every 50 ms and hands
 * each step to the UI thread, which advances the position and invalidates, and OnPaint draws from
 * that position. Brushes and pens are created once and released in Dispose, where mDisposed also
 * stops late callbacks and paints.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace RaltaRix.Utils {
	[DesignerCategory("Code")]
	public class MarqueeProgressBar : Control {
		private bool mDisposed;
		/// <summary>
		/// Kept at least 0 and below Width + ENTIRE_MARQUEE_LENGTH; the segments are drawn starting
		/// that length to its left.
		/// </summary>
		private double mMarqueePosition;

		private System.Threading.Timer mTimer;

		private Brush mBackgroundBrush;
		private Brush mMarqueeBrush;
		private Pen mBorderPen;
		private Pen mLightestMarqueeGradientPen;
		private Pen mLightMarqueeGradientPen;

		#region Constants

		private readonly Color BACKGROUND_COLOR = Color.White;
		private readonly Color BORDER_GRADIENT_COLOR = Color.FromArgb(255, 225, 225, 225);
		private readonly Color MARQUEE_COLOR = Color.LightGreen;
		private readonly Color LIGHT_MARQUEE_GRADIENT_COLOR = Color.FromArgb(255, 160, 255, 160);
		private readonly Color LIGHTEST_MARQUEE_GRADIENT_COLOR = Color.FromArgb(255, 225, 255, 225);

		private const int MARQUEE_SPEED_MILLISECONDS = 50;
		private const int MARQUEE_STEP_SIZE = 12;
		private const int SMALL_MARQUEE_RECTANGE_WIDTH = 7;
		private const int SMALL_MARQUEE_RECTANGE_SPACING = 2;
		private const int MARQUEE_SEGMENT_COUNT = 5;
		private const int PADDING = 2;
		/// <summary>
		/// Equals five segments of width 7 plus spacing 2, 5 × 9 = 45, so the whole marquee can sit
		/// just off the left edge.
		/// </summary>
		private const int ENTIRE_MARQUEE_LENGTH = 45;

		#endregion

		public MarqueeProgressBar() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			mBackgroundBrush = new SolidBrush(BACKGROUND_COLOR);
			mMarqueeBrush = new SolidBrush(MARQUEE_COLOR);
			mLightMarqueeGradientPen = new Pen(LIGHT_MARQUEE_GRADIENT_COLOR);
			mLightestMarqueeGradientPen = new Pen(LIGHTEST_MARQUEE_GRADIENT_COLOR);
			mBorderPen = new Pen(BORDER_GRADIENT_COLOR);

			mTimer = new System.Threading.Timer(new TimerCallback(TimerCallback));
			mTimer.Change(MARQUEE_SPEED_MILLISECONDS, MARQUEE_SPEED_MILLISECONDS);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (!mDisposed) {
					mDisposed = true;

					mTimer.Dispose();
					mBackgroundBrush.Dispose();
					mMarqueeBrush.Dispose();
					mLightestMarqueeGradientPen.Dispose();
					mLightMarqueeGradientPen.Dispose();
					mBorderPen.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void TimerCallback(Object state) {
			// The timer runs on a pool thread, so position and painting are touched only after
			// BeginInvoke moves the work onto the control's thread; without a handle there is
			// nothing to marshal to.
			if (mDisposed || !IsHandleCreated) return;
			try {
				BeginInvoke(new MethodInvoker(AdvanceMarquee));
			} catch (InvalidOperationException) {
				// Handle was destroyed or control disposed meanwhile; nothing to update.
			}
		}

		private void AdvanceMarquee() {
			if (mDisposed) return;
			if (this.Width > 0) {
				// With Width 100 the cycle is 145: positions 0, 12, ..., 144, then 156 % 145 = 11,
				// so the marquee re-enters from the left.
				mMarqueePosition = (mMarqueePosition + MARQUEE_STEP_SIZE) % (Width + ENTIRE_MARQUEE_LENGTH);
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e) {
			if (mDisposed || Height == 0 || Width == 0) return;

			e.Graphics.SetClip(e.ClipRectangle);
			e.Graphics.FillRectangle(mBackgroundBrush, e.ClipRectangle);

			Rectangle innerRectangle = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
			e.Graphics.DrawRectangle(mBorderPen, innerRectangle);

			Rectangle innerClipRectangle = e.ClipRectangle;
			// Shrinking the clip by the padding keeps segments off the border.
			innerClipRectangle.Inflate(-PADDING, -PADDING);
			e.Graphics.SetClip(innerClipRectangle);

			// Segments start at position − 45 and step by 9 pixels, so at position 0 the last one
			// spans x = −9 to −2 and is hidden; top 3 and height Height − 7 leave room for the
			// lines drawn one pixel above and below.
			Rectangle smallMarqueeRectangle = new Rectangle((int)mMarqueePosition - ENTIRE_MARQUEE_LENGTH, PADDING + 1, SMALL_MARQUEE_RECTANGE_WIDTH, this.Height - 2 * (PADDING + 1) - 1);
			for (int i = 0; i < MARQUEE_SEGMENT_COUNT; i++) {
				e.Graphics.FillRectangle(mMarqueeBrush, smallMarqueeRectangle);
				e.Graphics.DrawLine(mLightMarqueeGradientPen, smallMarqueeRectangle.X, smallMarqueeRectangle.Y, smallMarqueeRectangle.Right - 1, smallMarqueeRectangle.Y);
				e.Graphics.DrawLine(mLightMarqueeGradientPen, smallMarqueeRectangle.X, smallMarqueeRectangle.Bottom, smallMarqueeRectangle.Right - 1, smallMarqueeRectangle.Bottom);

				e.Graphics.DrawLine(mLightestMarqueeGradientPen, smallMarqueeRectangle.X, smallMarqueeRectangle.Y - 1, smallMarqueeRectangle.Right - 1, smallMarqueeRectangle.Y - 1);
				e.Graphics.DrawLine(mLightestMarqueeGradientPen, smallMarqueeRectangle.X, smallMarqueeRectangle.Bottom + 1, smallMarqueeRectangle.Right - 1, smallMarqueeRectangle.Bottom + 1);

				smallMarqueeRectangle.X += SMALL_MARQUEE_RECTANGE_WIDTH + SMALL_MARQUEE_RECTANGE_SPACING;
			}
		}
	}
}
