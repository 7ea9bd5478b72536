/*
 * Attaches to a tree item so that a left press on an unselected item does not take keyboard focus
 * until release, and a right press only selects it. While the left button is down, the item's data
 * context is exposed through Context.PreviewedItem, and it is cleared on release.
 */
using Microsoft.Xaml.Behaviors;
using Torrovio.Studio.UI.Controls;
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace Torrovio.Studio.UI.Behaviors
{
	/// <summary>
	/// Inherits from Behavior&lt;TorrovioTreeViewItem&gt; to provide 
	/// custom Behavior for Mouse Enter, Mouse Leave & for selecting a treeitem that is loosing focus.
	/// </summary>
	public class TreeViewItemMousePreviewBehavior : Behavior<TorrovioTreeViewItem>
	{

		protected override void OnAttached()
		{
			// Uses the tunnelling preview event so focusability changes before the item's own
			// press handling runs, while release and right-button handling use the bubbling
			// events.
			this.AssociatedObject.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
			this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;  
			this.AssociatedObject.MouseRightButtonDown += this.OnMouseRightButtonDown;
			this.AssociatedObject.MouseEnter += this.OnMouseEnter;
			this.AssociatedObject.MouseLeave += this.OnMouseLeave;
			base.OnAttached();
		}

		protected override void OnDetaching()
		{
			this.AssociatedObject.PreviewMouseLeftButtonDown -= this.OnPreviewMouseLeftButtonDown;
			this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
			this.AssociatedObject.MouseRightButtonDown -= this.OnMouseRightButtonDown;
			this.AssociatedObject.MouseEnter -= this.OnMouseEnter;
			this.AssociatedObject.MouseLeave -= this.OnMouseLeave;
			base.OnDetaching();
		}

        /// <summary>
        /// Optional; when null, the handlers still manage focus and selection but publish no
        /// PreviewedItem.
        /// </summary>
        public TorrovioTreeViewMousePreviewBehavior Context { get; set; }

        /// <summary>
		/// when you right click we want to selecting the tree item. The context menu need to be handled at TorrovioTreeView control
		/// </summary>
		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			this.AssociatedObject.IsSelected = true;
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// An unselected item is made non-focusable so the press cannot move keyboard focus;
			// focus follows on release.
			if (!this.AssociatedObject.IsSelected)
			{
				this.AssociatedObject.Focusable = false;
			}
			if (this.Context == null) { return; }
			this.Context.PreviewedItem = this.AssociatedObject.DataContext;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			this.AssociatedObject.Focusable = true;
			this.AssociatedObject.IsSelected = true;

            // ParentOfType walks up to the nearest TreeView, and making the item that scope's
            // focused element restores the focus the press withheld.
            var tree = this.AssociatedObject.ParentOfType<System.Windows.Controls.TreeView>();
            if (tree != null)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(tree), this.AssociatedObject);
            }
            if (this.Context == null) { return; }
			this.Context.PreviewedItem = null;
		}

		/// <summary>
		/// Entering or leaving also restores focusability, so an item is not left non-focusable
		/// when the up handler did not run for it.
		/// </summary>
		private void OnMouseLeave(object sender, MouseEventArgs e) => this.AssociatedObject.Focusable = true;

		private void OnMouseEnter(object sender, MouseEventArgs e) => this.AssociatedObject.Focusable = true;

	}
}
