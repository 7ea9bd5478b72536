/*
 * Shows text with a "See more"/"See less" toggle. On every load and every resize, ShowSeeMore is
 * recomputed from the newline count of FullText or from a measured line estimate of
 * ContentTextBox. Changing IsExpanded switches ContentTextBox between a fixed three-line, 60-unit
 * height and automatic size, and updates the toggle label. The size and unload handlers are added
 * on each load and removed on unload.
 */
using Torrovio.Core.UI.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Torrovio.Design.UI.Controls
{
	/// <summary>
	/// Interaction logic for SeeMoreTextBoxControl.xaml
	/// </summary>
	public partial class SeeMoreTextBoxControl : TorrovioUserControl
	{
		/// <summary>
		/// Defaults to an empty string, which UpdateTextDisplay treats as nothing to truncate.
		/// </summary>
		public static readonly DependencyProperty FullTextProperty =
			DependencyProperty.Register(nameof(FullText), typeof(string), typeof(SeeMoreTextBoxControl), new PropertyMetadata(string.Empty));

		/// <summary>
		/// Each change runs OnIsExpandedChanged, which resizes ContentTextBox.
		/// </summary>
		public static readonly DependencyProperty IsExpandedProperty =
		   DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(SeeMoreTextBoxControl), new PropertyMetadata(false, OnIsExpandedChanged));

		/// <summary>
		/// Written by UpdateTextDisplay: true when the text is judged longer than MAX_LINES.
		/// </summary>
		public static readonly DependencyProperty ShowSeeMoreProperty =
		  DependencyProperty.Register(nameof(ShowSeeMore), typeof(bool), typeof(SeeMoreTextBoxControl), new PropertyMetadata(false));

		public static readonly DependencyProperty MaxLinesProperty =
			DependencyProperty.Register(nameof(MaxLines), typeof(int), typeof(SeeMoreTextBoxControl), new PropertyMetadata(MAX_LINES));

		public static readonly DependencyProperty ToggleTextProperty =
			DependencyProperty.Register(nameof(ToggleText), typeof(string), typeof(SeeMoreTextBoxControl), new PropertyMetadata(SEE_MORE));

		/// <summary>
		/// Fixed collapsed height applied to ContentTextBox.
		/// </summary>
		private static readonly double mActualHeight = 60;
		private const int MAX_LINES = 3;
		private const string SEE_MORE = "See more";
		private const string SEE_LESS = "See less";

		public SeeMoreTextBoxControl()
		{
			InitializeComponent();
			Loaded += SeeMoreTextBoxControl_Loaded;
		}

		public string FullText
		{
			get => (string)GetValue(FullTextProperty);
			set => SetValue(FullTextProperty, value);
		}

		public bool IsExpanded
		{
			get => (bool)GetValue(IsExpandedProperty);
			set => SetValue(IsExpandedProperty, value);
		}

		public bool ShowSeeMore
		{
			get => (bool)GetValue(ShowSeeMoreProperty);
			set => SetValue(ShowSeeMoreProperty, value);
		}

		public int MaxLines
		{
			get => (int)GetValue(MaxLinesProperty);
			set => SetValue(MaxLinesProperty, value);
		}
		public string ToggleText
		{
			get => (string)GetValue(ToggleTextProperty);
			set => SetValue(ToggleTextProperty, value);
		}

		private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Named parts are null until InitializeComponent has run, so an early change is
			// skipped.
			if (d is SeeMoreTextBoxControl control && control.ContentTextBox != null)
			{
				bool isExpanded = (bool)e.NewValue;
				// Expanded means no line cap and NaN height (automatic size); collapsed means 3
				// lines at height 60.
				control.ContentTextBox.MaxLines = isExpanded ? int.MaxValue : MAX_LINES;
				control.ContentTextBox.Height = isExpanded ? double.NaN : mActualHeight;

				if (control.ToggleTextBlock != null)
				{
					// The label is written straight to ToggleTextBlock.
					control.ToggleTextBlock.Text = isExpanded ? SEE_LESS : SEE_MORE;
				}
			}
		}

		private void SeeMoreTextBoxControl_Loaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// Pairs with the removal in Unloaded, so repeated loads don't stack duplicate
			// handlers.
			SizeChanged += SeeMoreTextBoxControl_SizeChanged;
			Unloaded += SeeMoreTextBoxControl_Unloaded;
			UpdateTextDisplay();
		}

		private void SeeMoreTextBoxControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateTextDisplay();
		}

		private void SeeMoreTextBoxControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Loaded stays attached, so loading the control again (e.g. its tab shown again) subscribes anew.
			SizeChanged -= SeeMoreTextBoxControl_SizeChanged;
			Unloaded -= SeeMoreTextBoxControl_Unloaded;
		}

		private void UpdateTextDisplay()
		{
			if (string.IsNullOrWhiteSpace(FullText))
			{
				ShowSeeMore = false;
				return;
			}

			// Counts explicit newlines: "a\nb\nc\nd" splits into 4 parts, and 4 > 3 shows the
			// toggle without measuring.
			bool isLinesExceedingMaxLines = FullText.Split('\n').Length > MAX_LINES;

			// The short-circuit skips measuring when the newline count already exceeds the limit.
			bool isTextTruncated = isLinesExceedingMaxLines || IsTextExceedingMaxLines();
			ShowSeeMore = isTextTruncated;
		}

		public bool IsTextExceedingMaxLines()
		{
			// This reads ContentTextBox.Text rather than FullText; empty text counts as not
			// exceeding.
			if (string.IsNullOrEmpty(ContentTextBox.Text))
			{
				return false;
			}

			// Measuring with unbounded size updates the layout before ExtentHeight is read.
			ContentTextBox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

			// Line height is estimated as 1.2 × font size: FontSize 12 gives 14.4, and an extent
			// of 72 gives 5 lines.
			var lineHeight = ContentTextBox.FontSize * 1.2;
			var actualHeightNeeded = ContentTextBox.ExtentHeight;
			var implicitLines = actualHeightNeeded / lineHeight;

			// The threshold is MAX_LINES + 1 = 4, so an estimate of exactly 4.0 lines does not
			// count as exceeding.
			return implicitLines > MAX_LINES + 1;
		}

		/// <summary>
		/// To find nested control from another usercontrol
		/// </summary>		
		public static T FindVisualChild<T>(DependencyObject obj, string name) where T : DependencyObject
		{
			// Depth-first search over the visual tree for the first element of type T with the
			// given Name.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child is T result)
				{
					if ((result as FrameworkElement)?.Name == name)
					{
						return result;
					}
				}

				// Each child's subtree is searched before its next sibling, so the first match in
				// depth-first order wins.
				T descendent = FindVisualChild<T>(child, name);
				if (descendent != null)
				{
					if ((descendent as FrameworkElement)?.Name == name)
					{
						return descendent;
					}
				}
			}
			// Returns null when no descendant matches, including when obj has no children.
			return null;
		}
	}
}
