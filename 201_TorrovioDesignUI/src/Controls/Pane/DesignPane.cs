using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Design.UI.Controls.Pane
{
    /// <summary>
    /// One pane of a <see cref="Views.DesignView"/>: shows the elements of its <see cref="Content"/>. The design view
    /// shows or hides the parts of the pane by their anchor (<see cref="SetVisibility"/>); an element without an anchor
    /// of its own belongs to the pane's anchor.
    /// </summary>
    public abstract class DesignPane : ItemsControl
    {
        public static readonly DependencyProperty AnchorProperty =
            DependencyProperty.RegisterAttached("Anchor", typeof(AnchorType), typeof(DesignPane), new PropertyMetadata(AnchorType.All));

        private readonly AnchorType mAnchor;
        private readonly Dictionary<AnchorType, Visibility> mVisibilities = new Dictionary<AnchorType, Visibility>();
        private PaneContent mContent;

        protected DesignPane(AnchorType anchor)
        {
            mAnchor = anchor;
            Content = new PaneContent();
        }

        public static AnchorType GetAnchor(DependencyObject element) => (AnchorType)element.GetValue(AnchorProperty);

        public static void SetAnchor(DependencyObject element, AnchorType value) => element.SetValue(AnchorProperty, value);

        /// <summary>
        /// The elements the pane shows.
        /// </summary>
        public PaneContent Content
        {
            get => mContent;
            set
            {
                mContent = value ?? new PaneContent();
                foreach (var visibility in mVisibilities)
                {
                    Apply(visibility.Key, visibility.Value);
                }

                ItemsSource = mContent;
            }
        }

        /// <summary>
        /// Takes the elements of the content out of the pane (before another content comes in).
        /// </summary>
        public void Clear()
        {
            ItemsSource = null;
        }

        /// <summary>
        /// Shows or hides the elements of the given anchor (a <see cref="Visibility"/>), now and in a later content.
        /// </summary>
        public void SetVisibility(AnchorType anchor, object visibility)
        {
            mVisibilities[anchor] = (Visibility)visibility;
            Apply(anchor, (Visibility)visibility);
        }

        /// <summary>
        /// A layout of the elements left to right.
        /// </summary>
        protected static ItemsPanelTemplate HorizontalPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }

        private void Apply(AnchorType anchor, Visibility visibility)
        {
            foreach (var element in mContent.Where(e => (GetAnchor(e) == AnchorType.All ? mAnchor : GetAnchor(e)) == anchor))
            {
                element.Visibility = visibility;
            }
        }
    }
}
