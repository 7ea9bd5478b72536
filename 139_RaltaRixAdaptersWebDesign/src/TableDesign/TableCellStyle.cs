/*
 * Defines fixed color sets for table cells in several states and builds GDI+ drawing objects from
 * them on demand. Callers pick one of the shared static preset instances and ask it for brushes,
 * pens and fonts. Each Get method creates a new disposable object on every call, and this class
 * keeps no reference to it, so the caller owns it. The inactive presets swap the solid background
 * for a hatch pattern drawn over white.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class TableCellStyle
	{
		/// <summary>
		/// Point sizes, because the Font constructor used below takes its size in points by
		/// default. Secondary text is drawn smaller than the main text.
		/// </summary>
		private const int FONT_SIZE = 9;
		private const int SECONDARY_FONT_SIZE = 7;

		/// <summary>
		/// Pen widths for GetBorderPen and GetFocusedBorderPen. A focused border uses the same
		/// color as a normal one but is three times as wide.
		/// </summary>
		private const int BORDER_WIDTH = 1;
		private const int FOCUSED_BORDER_WIDTH = 3;

		private const string FONT_FAMILY = "Arial";

		private string mDescription;
		private Color mBackgroundColor;
		private Color mForegroundColor;
		private Color mSecondaryTextColor;
		private Color mBorderColor;
		/// <summary>
		/// When true, GetBackgroundBrush returns a hatch brush built from mBackgroundHatchStyle
		/// instead of a solid brush.
		/// </summary>
		private bool mAlternateBackgroundFillStyle;
		private HatchStyle mBackgroundHatchStyle;

		private static readonly Color DEFAULT_BACKGROUND_COLOR = Color.White;
		private static readonly Color DEFAULT_FOREGROUND_COLOR = Color.Black;
		private static readonly Color DEFAULT_SECONDARY_COLOR = Color.DarkGray;
		private static readonly Color DEFAULT_BORDER_COLOR = Color.DarkGray;

		private static readonly Color UNMATCHED_BACKGROUND_COLOR = Color.FromArgb(246, 237, 238);
		private static readonly Color UNMATCHED_FOREGROUND_COLOR = Color.Black;
		private static readonly Color UNMATCHED_SECONDARY_COLOR = Color.DarkRed;
		private static readonly Color UNMATCHED_BORDER_COLOR = Color.Black;

		private static readonly Color MATCH_BACKGROUND_COLOR = Color.FromArgb(219, 229, 241);
		private static readonly Color MATCH_FOREGROUND_COLOR = Color.Black;
		private static readonly Color MATCH_SECONDARY_COLOR = Color.DarkBlue;
		private static readonly Color MATCH_BORDER_COLOR = Color.DarkBlue;

		private static readonly Color DATA_BACKGROUND_COLOR = Color.FromArgb(198, 239, 206);
		private static readonly Color DATA_FOREGROUND_COLOR = Color.Black;
		private static readonly Color DATA_SECONDARY_COLOR = Color.DarkGreen;
		private static readonly Color DATA_BORDER_COLOR = Color.DarkGreen;

		private static readonly Color SELECTED_BACKGROUND_COLOR = Color.FromArgb(49, 105, 197);
		private static readonly Color SELECTED_FOREGROUND_COLOR = Color.White;
		private static readonly Color SELECTED_SECONDARY_COLOR = Color.White;
		private static readonly Color SELECTED_BORDER_COLOR = Color.Black;

		private static readonly Color INACTIVE_BACKGROUND_COLOR = Color.Silver;
		private static readonly Color INACTIVE_FOREGROUND_COLOR = Color.Gray;
		private static readonly Color INACTIVE_SECONDARY_COLOR = Color.Gray;
		private static readonly Color INACTIVE_BORDER_COLOR = Color.DarkGray;

		/// <summary>
		/// Static field initializers run in source order, so these presets must stay below the
		/// color fields they read. Moved above them, they would capture default, empty Color
		/// values.
		/// </summary>
		public static readonly TableCellStyle DefaultCellStyle = 
			new TableCellStyle("Matched", 
			DEFAULT_BACKGROUND_COLOR, DEFAULT_FOREGROUND_COLOR, DEFAULT_SECONDARY_COLOR, DEFAULT_BORDER_COLOR);

		public static readonly TableCellStyle MatchCellStyle = 
			new TableCellStyle("Match", 
			MATCH_BACKGROUND_COLOR, MATCH_FOREGROUND_COLOR, MATCH_SECONDARY_COLOR, MATCH_BORDER_COLOR);

		public static readonly TableCellStyle DataCellStyle = 
			new TableCellStyle("Data", 
			DATA_BACKGROUND_COLOR, DATA_FOREGROUND_COLOR, DATA_SECONDARY_COLOR, DATA_BORDER_COLOR);

		/// <summary>
		/// The Selected and Inactive presets carry an empty description, unlike the others.
		/// </summary>
		public static readonly TableCellStyle SelectedCellStyle = 
			new TableCellStyle("", 
			SELECTED_BACKGROUND_COLOR, SELECTED_FOREGROUND_COLOR, SELECTED_SECONDARY_COLOR, SELECTED_BORDER_COLOR);

		public static readonly TableCellStyle InactiveCellStyle = 
			new TableCellStyle("", 
			INACTIVE_BACKGROUND_COLOR, INACTIVE_FOREGROUND_COLOR, INACTIVE_SECONDARY_COLOR, INACTIVE_BORDER_COLOR, true, HatchStyle.LightUpwardDiagonal);

		/// <summary>
		/// Keeps the normal data background but sets the hatch flag, and draws text, secondary text
		/// and border in ForestGreen. For example, GetBackgroundBrush gives LightUpwardDiagonal
		/// lines in the data background color over white.
		/// </summary>
		public static readonly TableCellStyle InactiveDataCellStyle = 
			new TableCellStyle("Data", 
			DATA_BACKGROUND_COLOR, Color.ForestGreen, Color.ForestGreen, Color.ForestGreen, true, HatchStyle.LightUpwardDiagonal);

		public static readonly TableCellStyle InactiveMatchCellStyle = 
			new TableCellStyle("Match", 
			MATCH_BACKGROUND_COLOR, Color.SteelBlue, Color.SteelBlue, Color.SteelBlue, true, HatchStyle.LightUpwardDiagonal);

		/// <summary>
		/// Builds a solid-fill style. The BackwardDiagonal hatch is stored but never used, because
		/// the alternate fill flag passed here is false.
		/// </summary>
		public TableCellStyle(string description,
						  Color backgroundColor,
						  Color foregroundColor,
						  Color secondaryTextColor,
						  Color borderColor)
			: this(description, backgroundColor, foregroundColor, secondaryTextColor, borderColor, false, HatchStyle.BackwardDiagonal)
		{
		}

		public TableCellStyle(string description,
						  Color backgroundColor,
						  Color foregroundColor,
						  Color secondaryTextColor,
						  Color borderColor,
							bool alternateBackgroundFillStyle,
							HatchStyle backgroundHatchStyle)
		{
			mDescription = description;
			mBackgroundColor = backgroundColor;
			mForegroundColor = foregroundColor;
			mSecondaryTextColor = secondaryTextColor;
			mBorderColor = borderColor;
			mBackgroundHatchStyle = backgroundHatchStyle;
			mAlternateBackgroundFillStyle = alternateBackgroundFillStyle;
		}

		public string Description
		{
			get { return mDescription; }
		}

		public Color BackgroundColor
		{
			get { return mBackgroundColor; }
		}

		public Color ForegroundColor
		{
			get { return mForegroundColor; }
		}

		public Color SecondaryTextColor
		{
			get { return mSecondaryTextColor; }
		}

		public Color BorderColor
		{
			get { return mBorderColor; }
		}

		/// <summary>
		/// For InactiveCellStyle this returns a LightUpwardDiagonal HatchBrush with Silver lines on
		/// White. For DefaultCellStyle it returns a White SolidBrush.
		/// </summary>
		public Brush GetBackgroundBrush()
		{
			if (mAlternateBackgroundFillStyle)
				return new HatchBrush(mBackgroundHatchStyle, mBackgroundColor, Color.White);
			else
				return new SolidBrush(mBackgroundColor);
		}

		public Brush GetForegroundBrush()
		{
			return new SolidBrush(mForegroundColor);
		}

		public Brush GetSecondaryTextBrush()
		{
			return new SolidBrush(mSecondaryTextColor);
		}

		/// <summary>
		/// Creates a new Arial font of size 9 on each call, and the same for every preset. The
		/// styles differ only in color and fill.
		/// </summary>
		public Font GetFont()
		{
			return new Font(FONT_FAMILY, FONT_SIZE);
		}

		public Font GetSecondaryTextFont()
		{
			return new Font(FONT_FAMILY, SECONDARY_FONT_SIZE);
		}

		/// <summary>
		/// Creates a new 1-width pen in the border color. GetFocusedBorderPen does the same with
		/// width 3.
		/// </summary>
		public Pen GetBorderPen()
		{
			return new Pen(mBorderColor, BORDER_WIDTH);
		}

		public Pen GetFocusedBorderPen()
		{
			return new Pen(mBorderColor, FOCUSED_BORDER_WIDTH);
		}
	}
}
