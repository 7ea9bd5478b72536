/*
 * Moves keyboard focus into a ContentControl's content when that content loads or becomes visible,
 * if its DataContext is an IContentProviderViewModel. The ContentControl's Loaded handler wires
 * the content's Loaded, IsVisibleChanged and Unloaded handlers, and the content's Unloaded removes
 * them again. Focus goes to the first WindowsFormsHost found in the content, through the Win32
 * SetFocus call when the host already has a window handle, or otherwise to the element itself.
 */
using Microsoft.Xaml.Behaviors;
using Torrovio.Studio.Shared;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using Telerik.Windows.Controls;

namespace Torrovio.Design.UI.Behaviors
{
	/// <summary>
	/// <see cref="Behavior" /> that invokes <see cref="SetFocus" /> on the associated object's containing <see cref="ContentControl" />  when an element loads
	/// </summary>
	public class DesignerFocusOnActivateBehavior : Behavior<ContentControl>
	{
		/// <summary>
		/// Win32 SetFocus takes a native window handle and focuses that window directly.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr SetFocus(IntPtr hWnd);

		/// <inheritdoc cref="Behavior.OnAttached" />
		protected override void OnAttached()
		{
			if (AssociatedObject != null)
			{
				AssociatedObject.Loaded += ContentControl_Loaded;
				AssociatedObject.Unloaded += ContentControl_Unloaded;
			}
			base.OnAttached();
		}

		//using ContentControl.Loaded event.  ContentControls get loaded before user control content loads.
		private void ContentControl_Loaded(object sender, RoutedEventArgs e)
		{
			var element = AssociatedObject?.Content as FrameworkElement;
			// Content without an IContentProviderViewModel DataContext gets no focus handling at
			// all.
			if (element != null && element.DataContext is IContentProviderViewModel)
			{
				element.Loaded += OnControlLoaded;
				element.IsVisibleChanged += OnVisibleChanged;
				element.Unloaded += OnControlUnloaded;
			}
		}

		private void ContentControl_Unloaded(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject != null)
			{
				// OnAttached is the only place these are added, so after this runs later loads of
				// the ContentControl wire nothing.
				AssociatedObject.Loaded -= ContentControl_Loaded;
				AssociatedObject.Unloaded -= ContentControl_Unloaded;
			}
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			SetFocus(sender as FrameworkElement);
		}

		private void OnControlUnloaded(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element != null)
			{
				element.IsVisibleChanged -= OnVisibleChanged;
				element.Loaded -= OnControlLoaded;
				element.Unloaded -= OnControlUnloaded;
			}
		}

		private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only the change to visible triggers focus; hiding does nothing.
			if ((bool)e.NewValue)
			{
				SetFocus(sender as FrameworkElement);
			}
		}

		private void SetFocus(FrameworkElement element)
		{
			// ChildrenOfType searches the element's descendants, and only the first host found is
			// used.
			var windowsFormsHosts = element.ChildrenOfType<WindowsFormsHost>();//separate search not done in effort to reduce extra searching
			var windowsFormsHost = windowsFormsHosts.FirstOrDefault();
			if (windowsFormsHost != null)
			{
				// A zero handle means the host's native window does not exist yet, so WPF focus on
				// the host is used instead.
				if (windowsFormsHost.Handle == IntPtr.Zero)
				{
					windowsFormsHost.Focus();
				}
				else
				{
					SetFocus(windowsFormsHost.Handle);
				}
				return;
			}
			// With no WinForms host in the content, plain WPF focus goes to the element.
			element.Focus();
		}
	}
}
