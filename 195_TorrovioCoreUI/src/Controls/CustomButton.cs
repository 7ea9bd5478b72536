/*
 * A WPF Button that adds dependency properties for a geometry image, its height, width and
 * padding, and a corner radius, and clears the focused element of its focus scope whenever it
 * captures the mouse. The constructor attaches the capture and Unloaded handlers. Unloaded
 * detaches them unless RdpRemoteDisconnect is true. Loaded re-attaches them with remove-then-add
 * pairs, so a control that is loaded again after unloading has exactly one subscription of each.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Behaviors;

namespace Torrovio.Core.UI.Controls
{
	public class CustomButton : Button, IRdpSessionAwareControl
	{
		/// <summary>
		/// Registered with null metadata, so the defaults are the type defaults: a null geometry, 0
		/// for the sizes, and an all-zero Thickness and CornerRadius.
		/// </summary>
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(Geometry), typeof(CustomButton), null);
		public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(CustomButton), null);
		public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(CustomButton), null);
		public static readonly DependencyProperty ImagePaddingProperty = DependencyProperty.Register("ImagePadding", typeof(Thickness), typeof(CustomButton), null);
		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(CustomButton), null);

		public Geometry Image
		{
			get { return (Geometry)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		public double ImageHeight
		{
			get { return (double)GetValue(ImageHeightProperty); }
			set { SetValue(ImageHeightProperty, value); }
		}

		public double ImageWidth
		{
			get { return (double)GetValue(ImageWidthProperty); }
			set { SetValue(ImageWidthProperty, value); }
		}

		public Thickness ImagePadding
		{
			get { return (Thickness)GetValue(ImagePaddingProperty); }
			set { SetValue(ImagePaddingProperty, value); }
		}

		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public CustomButton()
		{
			GotMouseCapture += OnGotMouseCapture;
			Unloaded += OnUnloaded;
			Loaded += OnLoaded;
			RdpSessionSupport.SetEnabled(this, true);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Removing before adding keeps a single subscription. On the first load this undoes
			// and redoes the constructor's subscription; after an unload that detached the
			// handler, the removal is a no-op and the add restores it.
			GotMouseCapture -= OnGotMouseCapture;
			GotMouseCapture += OnGotMouseCapture;
			Unloaded -= OnUnloaded;
			Unloaded += OnUnloaded;
		}

		private void OnGotMouseCapture(object sender, MouseEventArgs e)
		{
			//If "Mouse capture", "focused element" must be removed from the focus scope. 
			DependencyObject focusScope = FocusManager.GetFocusScope(this);
			// Clearing the scope's focused element means that pressing the button leaves no
			// element logically focused in that scope.
			FocusManager.SetFocusedElement(focusScope, null);
		}

		#region IRdpSessionAwareControl

		public bool RdpRemoteDisconnect { get; set; }

		#endregion

		#region Private Methods

		/// <summary>
		/// OnLoaded itself is never detached, and that is what lets a later load restore the
		/// handlers removed here.
		/// </summary>
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// While RdpRemoteDisconnect is true, the handlers stay attached through the unload.
			if (RdpRemoteDisconnect)
			{
				return;
			}
			GotMouseCapture -= OnGotMouseCapture;
			Unloaded -= OnUnloaded;
		}

		#endregion
	}
}
