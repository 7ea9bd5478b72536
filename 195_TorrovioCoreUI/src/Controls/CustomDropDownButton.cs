/*
 * A Telerik RadDropDownButton that adds an image, drop-down sizing, padding, popup placement, a
 * composite type, a hover brush and an AutoAdjustPopup flag. It forwards three moments to a
 * TorrovioButton: DropDownOpening, DropDownOpened, and a left-button release on its template
 * popup, which it passes on as DropDownClosed. The popup is looked up by the template part name
 * "DropDownPopup" on every Loaded and kept in mDropDownPopup so that its handler can be moved or
 * removed later. Handlers are attached in the constructor, re-attached on Loaded with
 * remove-then-add pairs, and detached on Unloaded unless RdpRemoteDisconnect is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;
using Telerik.Windows.Controls;

namespace Torrovio.Core.UI.Controls
{
	public class CustomDropDownButton : RadDropDownButton, IRdpSessionAwareControl
	{
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Geometry), typeof(CustomDropDownButton), null);
		public static readonly DependencyProperty DropDownPaddingProperty = DependencyProperty.Register("DropDownPadding", typeof(Thickness), typeof(CustomDropDownButton), null);
		public static readonly DependencyProperty DropDownImageHeightProperty = DependencyProperty.Register("DropDownImageHeight", typeof(double), typeof(CustomDropDownButton), null);
		public static readonly DependencyProperty DropDownImageWidthProperty = DependencyProperty.Register("DropDownImageWidth", typeof(double), typeof(CustomDropDownButton), null);
		/// <summary>
		/// Defaults to CompositeButtonType.ButtonOnly when no value is set.
		/// </summary>
		public static readonly DependencyProperty TypeProperty = DependencyProperty.Register("Type", typeof(CompositeButtonType), typeof(CustomDropDownButton), new PropertyMetadata(CompositeButtonType.ButtonOnly));
		/// <summary>
		/// Defaults to PlacementMode.Right when no value is set.
		/// </summary>
		public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(CustomDropDownButton), new PropertyMetadata(PlacementMode.Right));
		public static readonly DependencyProperty RoundButtonHoverColorProperty =
		DependencyProperty.Register("RoundButtonHoverColor", typeof(SolidColorBrush), typeof(CustomDropDownButton), null);

		// Using a DependencyProperty as the backing store for AutoAdjust.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty AutoAdjustPopupProperty =
			DependencyProperty.Register("AutoAdjustPopup", typeof(bool), typeof(CustomDropDownButton), new PropertyMetadata(false));

		/// <summary>
		/// Holds the template part "DropDownPopup". It is null before a template with that part is
		/// found, and it is cleared on a detaching unload.
		/// </summary>
		private System.Windows.Controls.Primitives.Popup mDropDownPopup;

		public Geometry Image
		{
			get { return (Geometry)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		public double DropDownImageHeight
		{
			get { return (double)GetValue(DropDownImageHeightProperty); }
			set { SetValue(DropDownImageHeightProperty, value); }
		}

		public double DropDownImageWidth
		{
			get { return (double)GetValue(DropDownImageWidthProperty); }
			set { SetValue(DropDownImageWidthProperty, value); }
		}

		public Thickness DropDownPadding
		{
			get { return (Thickness)GetValue(DropDownPaddingProperty); }
			set { SetValue(DropDownPaddingProperty, value); }
		}

		public PlacementMode PopupPlacement
		{
			get { return (PlacementMode)GetValue(PopupPlacementProperty); }
			set { SetValue(PopupPlacementProperty, value); }
		}

		public CompositeButtonType Type
		{
			get { return (CompositeButtonType)GetValue(TypeProperty); }
			set { SetValue(TypeProperty, value); }
		}

		public SolidColorBrush RoundButtonHoverColor
		{
			get { return (SolidColorBrush)GetValue(RoundButtonHoverColorProperty); }
			set { SetValue(RoundButtonHoverColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether AutoAdjust.
		/// </summary>
		public bool AutoAdjustPopup
		{
			get { return (bool)GetValue(AutoAdjustPopupProperty); }
			set { SetValue(AutoAdjustPopupProperty, value); }
		}

		public CustomDropDownButton()
		{
			GotMouseCapture += OnGotMouseCapture;
			Unloaded += OnUnloaded;
			DropDownOpened += OnDropDownOpened;
			DropDownOpening += OnDropDownOpening;
			Loaded += OnLoaded;
			RdpSessionSupport.SetEnabled(this, true);
		}

		#region IRdpSessionAwareControl

		public bool RdpRemoteDisconnect { get; set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// Each event gets a remove-then-add pair, so the first load does not double the
		/// constructor's subscriptions and a load after an unload restores them.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			GotMouseCapture -= OnGotMouseCapture;
			GotMouseCapture += OnGotMouseCapture;
			DropDownOpened -= OnDropDownOpened;
			DropDownOpened += OnDropDownOpened;
			DropDownOpening -= OnDropDownOpening;
			DropDownOpening += OnDropDownOpening;
			Unloaded -= OnUnloaded;
			Unloaded += OnUnloaded;

			// The handler is unhooked from the previously found popup before the lookup. If the
			// template was replaced, this leaves no handler on the old popup; if it is the same
			// popup, this avoids a second subscription.
			if (mDropDownPopup != null)
			{
				mDropDownPopup.MouseLeftButtonUp -= OnDropDownClosed;
			}
			// GetTemplateChild returns null when no template is applied or the template lacks a
			// part with this name; in that case no DropDownClosed is ever forwarded.
			mDropDownPopup = GetTemplateChild("DropDownPopup") as System.Windows.Controls.Primitives.Popup;
			if (mDropDownPopup != null)
			{
				mDropDownPopup.MouseLeftButtonUp += OnDropDownClosed;
			}
		}

		private void OnDropDownOpening(object sender, RoutedEventArgs args)
		{
			RaiseEvent(TorrovioButtonEventType.DropDownOpening, args);
		}

		private void OnDropDownOpened(object sender, RoutedEventArgs args)
		{
			RaiseEvent(TorrovioButtonEventType.DropDownOpened, args);
		}

		/// <summary>
		/// Wired to the popup's MouseLeftButtonUp rather than to a close event, so it runs on every
		/// left-button release inside the popup.
		/// </summary>
		private void OnDropDownClosed(object sender, RoutedEventArgs args)
		{
			RaiseEvent(TorrovioButtonEventType.DropDownClosed, args);
		}

		private void OnGotMouseCapture(object sender, MouseEventArgs e)
		{
			//If "Mouse capture", "focused element" must be removed from the focus scope. 
			DependencyObject focusScope = FocusManager.GetFocusScope(this);
			FocusManager.SetFocusedElement(focusScope, null);
		}

		/// <summary>
		/// OnLoaded stays attached, so a later load re-subscribes everything detached here and
		/// finds the popup again.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// While RdpRemoteDisconnect is true, every handler and the popup reference are kept.
			if (RdpRemoteDisconnect)
			{
				return;
			}

			if (mDropDownPopup != null)
			{
				mDropDownPopup.MouseLeftButtonUp -= OnDropDownClosed;
				mDropDownPopup = null;
			}
			GotMouseCapture -= OnGotMouseCapture;
			DropDownOpened -= OnDropDownOpened;
			DropDownOpening -= OnDropDownOpening;
			Unloaded -= OnUnloaded;
		}

		/// <summary>
		/// A two-parameter overload that is separate from UIElement.RaiseEvent(RoutedEventArgs). It
		/// raises nothing on this control itself; it only hands the event type and args to a
		/// TorrovioButton. Null args, or args that do not meet the checks below, are dropped
		/// silently.
		/// </summary>
		private void RaiseEvent(TorrovioButtonEventType evtType, RoutedEventArgs args)
		{
			if (args == null)
			{
				return;
			}

			// The target is chosen from the event's Source rather than from sender. Forwarding
			// happens only when that source is a RadDropDownButton and its TemplatedParent is a
			// TorrovioButton.
			RadDropDownButton source = args.Source as RadDropDownButton;
			if (source != null)
			{
				TorrovioButton templatedParent = source.TemplatedParent as TorrovioButton;
				if (templatedParent != null)
				{
					templatedParent.RaiseEvent(evtType, args);
				}
			}
		}

		#endregion
	}
}
