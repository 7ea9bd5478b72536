using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls.Primitives;

namespace Torrovio.Autopilot.Design.UI.Behaviors;

/// <summary>
/// Gives focus to the attached panel when the user clicks its empty space.
///
/// While keyboard focus is inside the panel, a click elsewhere in the host
/// window, or Enter without Shift while no button has focus, clears the
/// keyboard focus.
///
/// Clicks inside popups anchored within the panel (e.g. an open
/// SearchableComboBox dropdown) count as clicks inside the panel: the popup
/// body is outside the panel's visual tree but its focus should be preserved.
/// </summary>
public class FocusOnEmptySpaceClickBehavior : Behavior<System.Windows.Controls.Panel>
{
    private FrameworkElement mHostRoot;
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.MouseDown += OnMouseDown;
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
        // If the panel is already loaded, Loaded will not fire again for this attachment, so the
        // handlers are hooked now.
        if(AssociatedObject.IsLoaded)
        {
            HookHostRoot();
        }
    }
    protected override void OnDetaching()
    {
        AssociatedObject.MouseDown -= OnMouseDown;
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        UnhookHostRoot();
        base.OnDetaching();
    }
    private void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Take focus only when the panel's own empty space was clicked.
        // Controls handle their own focus naturally
        if(ReferenceEquals(e.OriginalSource, AssociatedObject))
        {
            AssociatedObject.Focus();
        }
    }
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        HookHostRoot();
    }
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Only the host root is released; the panel's own handlers stay until detaching, so
        // reloading the panel hooks the host root again.
        UnhookHostRoot();
    }
    private void HookHostRoot()
    {
        var source = PresentationSource.FromVisual(AssociatedObject);
        // There is no root before a presentation source exists. Hooking the same root twice is
        // skipped so the handlers are not added twice.
        if(source?.RootVisual is not FrameworkElement root || ReferenceEquals(root, mHostRoot))
        {
            return;
        }
        // Moving to a different root removes the handlers from the previous one first.
        UnhookHostRoot();
        mHostRoot = root;
        // handledEventsToo: input already handled by child controls must
        // still be seen here
        mHostRoot.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnHostPreviewMouseDown), handledEventsToo: true);
        mHostRoot.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnHostPreviewKeyDown), handledEventsToo: true);
    }
    private void UnhookHostRoot()
    {
        if(mHostRoot != null)
        {
            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            mHostRoot.RemoveHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnHostPreviewMouseDown));
            mHostRoot.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnHostPreviewKeyDown));
            mHostRoot = null;
        }
    }
    private void OnHostPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if(!AssociatedObject.IsKeyboardFocusWithin)
        {
            return;
        }
        // A source that is not a DependencyObject cannot be walked and is ignored.
        if(e.OriginalSource is not DependencyObject click)
        {
            return;
        }
        if(IsInsidePanelOrChildPopup(click, AssociatedObject))
        {
            return;
        }
        ClearKeyboardFocus();
    }
    private void OnHostPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Only plain Enter leaves the panel; Shift+Enter passes through.
        if((e.Key != Key.Enter && e.Key != Key.Return) || (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
        {
            return;
        }
        if(!AssociatedObject.IsKeyboardFocusWithin)
        {
            return;
        }
        // Returning leaves Enter unhandled so a focused button still receives it.
        if(Keyboard.FocusedElement is ButtonBase)
        {
            return;
        }
        ClearKeyboardFocus();
        // Handled so the Enter is not processed further once focus has been cleared.
        e.Handled = true;
    }

    private void ClearKeyboardFocus()
    {
        if(mHostRoot == null)
        {
            return;
        }
        // The root becomes the scope's focused element first, so the scope's logical focus no
        // longer points into the panel. Keyboard.ClearFocus alone leaves that logical focus as it
        // was.
        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(mHostRoot), mHostRoot);
        Keyboard.ClearFocus();
    }
    /// <summary>
    /// Walks up the visual (or logical) tree from the click target. Returns
    /// true if the click originated inside the panel itself OR inside a
    /// Popup whose placement target lies within the panel (e.g.
    /// SearchableComboBox's dropdown). The popup body lives in a separate
    /// visual tree, so the walk continues from the popup's placement target
    /// when it runs out of parents.
    /// </summary>
    private static bool IsInsidePanelOrChildPopup(DependencyObject candidate, DependencyObject panel)
    {
        DependencyObject current = candidate;
        while(current != null)
        {
            if(ReferenceEquals(current, panel))
            {
                return true;
            }
            // VisualTreeHelper.GetParent accepts only Visual or Visual3D, so content elements use
            // their logical parent.
            var parent = current is Visual || current is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(current)
                : LogicalTreeHelper.GetParent(current);
            // At the root of a separate tree, the walk jumps to the hosting popup's placement
            // target. If there is none, the loop ends and returns false.
            if(parent == null)
            {
                var popup = FindPopupFor(current);
                if(popup?.PlacementTarget != null)
                {
                    parent = popup.PlacementTarget;
                }
            }
            current = parent;
        }
        return false;
    }
    /// <summary>
    /// Finds the Popup hosting the given element by walking its logical
    /// parents, falling back to the templated parent.
    /// </summary>
    private static Popup FindPopupFor(DependencyObject root)
    {
        DependencyObject current = root;
        while(current != null)
        {
            if(current is Popup popup)
            {
                return popup;
            }
            var parent = LogicalTreeHelper.GetParent(current);
            if(parent == null && current is FrameworkElement element)
            {
                // When there is no logical parent, the templated parent is used as a fallback.
                parent = element.Parent ?? element.TemplatedParent;
            }
            if(parent == null)
            {
                break;
            }
            current = parent;
        }
        return null;
    }
}
