/*
 * Hosts a designer surface and exposes its toolbar, explorer, property grid and designer status
 * panes as dependency properties that XAML or bindings can set. Each pane kind works the same way:
 * a Pane property replaces the pane object held in the matching Default*Pane property, and a
 * Content property replaces the content inside that pane. One-shot flags connect the two
 * callbacks, so content that arrives together with a new pane is not pushed into it a second time.
 * Visibility properties are forwarded to the panes through one shared callback keyed by
 * AnchorType. When the view loads, designer content can move from a template presenter into the
 * DesignerHost.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.UI.Controls;
using Torrovio.Design.UI.Controls.Pane;

namespace Torrovio.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for DesignView.xaml
    /// </summary>
    public partial class DesignView : TorrovioUserControl, IDesignView
    {
        /// <summary>
        /// One-shot flags, one per pane kind. The pane-changed callback sets a flag, and the next
        /// content-changed callback for that pane clears it and returns early without touching the
        /// pane. A flag is never cleared any other way.
        /// </summary>
        private bool mIsDesignerStatusPaneChanged;
        private bool mIsExplorerPaneChanged;
        private bool mIsPropertyGridPaneChanged;
        private bool mIsToolbarPaneChanged;

        /// <summary>
        /// Holds the template part found in OnApplyTemplate, or null if the template has no such
        /// part; OnDesignViewLoad reads it once.
        /// </summary>
        private ContentPresenter mDesignViewContentPresenter;

        #region DesignerStatus DependencyProperty
        /// <summary>
        /// The pane object for the designer status area. Assigning it runs
        /// OnDesignerStatusPaneChanged, which makes the new pane the target that content and
        /// visibility changes are applied to.
        /// </summary>
        public static readonly DependencyProperty DesignerStatusPaneProperty =
                DependencyProperty.Register("DesignerStatusPane", typeof(DesignerStatusPane), typeof(DesignView),
                                            new PropertyMetadata(null, new PropertyChangedCallback(OnDesignerStatusPaneChanged)));
        public DesignerStatusPane DesignerStatusPane
        {
            get { return (DesignerStatusPane)GetValue(DesignerStatusPaneProperty); }
            set { SetValue(DesignerStatusPaneProperty, value); }
        }

        public static readonly DependencyProperty DesignerStatusVisibilityProperty =
            DependencyProperty.Register("DesignerStatusVisibility", typeof(Visibility), typeof(DesignView),
                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));
        public Visibility DesignerStatusVisibility
        {
            get { return (Visibility)GetValue(DesignerStatusVisibilityProperty); }
            set { SetValue(DesignerStatusVisibilityProperty, value); }
        }

        /// <summary>
        /// The metadata default is one PaneContent instance created when the property is
        /// registered, and WPF shares that instance across every DesignView until a value is set.
        /// The constructor replaces it with the default pane's own content.
        /// </summary>
        public static readonly DependencyProperty DesignerStatusContentProperty =
                DependencyProperty.Register("DesignerStatusContent", typeof(PaneContent), typeof(DesignView),
                                            new PropertyMetadata(new PaneContent(), new PropertyChangedCallback(OnDesignerStatusContentChanged)));
        public PaneContent DesignerStatusContent
        {
            get { return (PaneContent)GetValue(DesignerStatusContentProperty); }
            set { SetValue(DesignerStatusContentProperty, value); }
        }

        /// <summary>
        /// The pane that content and visibility changes act on. It starts as a new pane and is
        /// replaced whenever DesignerStatusPane changes.
        /// </summary>
        public DesignerStatusPane DefaultDesignerStatusPane { get; set; } = new DesignerStatusPane();
        /// <summary>
        /// The order matters. Setting the pane first arms the flag, so setting the content next is
        /// absorbed by the flag and does not clear the pane that already owns that content.
        /// </summary>
        private void InitializeDesignerStatusPane()
        {
            SetValue(DesignerStatusPaneProperty, DefaultDesignerStatusPane);
            SetValue(DesignerStatusContentProperty, DefaultDesignerStatusPane.Content);
        }

        /// <summary>
        /// Replaces the working pane with the new value; a value that is not a DesignerStatusPane
        /// becomes null. The flag is then armed so the content assignment that follows is skipped.
        /// </summary>
        private static void OnDesignerStatusPaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null)
            {
                view.DefaultDesignerStatusPane = e.NewValue as DesignerStatusPane;
                view.mIsDesignerStatusPaneChanged = true;
            }
        }

        /// <summary>
        /// Runs for every change to DesignerStatusContent. It either uses up the flag set by a pane
        /// change, or clears the current pane and hands it the new content.
        /// </summary>
        private static void OnDesignerStatusContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            // The first change after a pane swap is taken to be the content of that new pane, so
            // the callback only resets the flag and returns.
            if (view != null && view.mIsDesignerStatusPaneChanged)
            {
                view.mIsDesignerStatusPaneChanged = false;
                return;
            }

            if (view != null)
            {
                // Clears the pane before the new content is assigned. A non-PaneContent value is
                // assigned as null.
                view.DefaultDesignerStatusPane.Clear();
                view.DefaultDesignerStatusPane.Content = e.NewValue as PaneContent;
            }
        }
        #endregion DesignerStatus DependencyProperty

        /// <summary>
        /// The element that shows the designer. It has no change callback. OnDesignViewLoad checks
        /// once whether it is a DesignViewContentControl and, if so, moves the template content
        /// into it.
        /// </summary>
        public static readonly DependencyProperty DesignerHostProperty =
            DependencyProperty.Register("DesignerHost", typeof(FrameworkElement), typeof(DesignView));

        public FrameworkElement DesignerHost
        {
            get { return (FrameworkElement)GetValue(DesignerHostProperty); }
            set { SetValue(DesignerHostProperty, value); }
        }

        #region DesignerHost2 DependencyProperty
        public static readonly DependencyProperty DesignerHost2Property =
            DependencyProperty.Register("DesignerHost2", typeof(FrameworkElement), typeof(DesignView));

        /// <summary>
        /// Defaults to Collapsed and has no callback, so the second host stays hidden until a
        /// caller sets this to Visible.
        /// </summary>
        public static readonly DependencyProperty DesignerHost2VisibilityProperty =
                            DependencyProperty.Register("DesignerHost2Visibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Collapsed));
        public FrameworkElement DesignerHost2
        {
            get { return (FrameworkElement)GetValue(DesignerHost2Property); }
            set { SetValue(DesignerHost2Property, value); }
        }

        //to set the visibility of designer host control 2
        public Visibility DesignerHost2Visibility
        {
            get { return (Visibility)GetValue(DesignerHost2VisibilityProperty); }
            set { SetValue(DesignerHost2VisibilityProperty, value); }
        }
        #endregion DesignerHost2 DependencyProperty

        #region Summary DependencyProperty
        public static readonly DependencyProperty SummaryProperty =
            DependencyProperty.Register("Summary", typeof(FrameworkElement), typeof(DesignView));
        public FrameworkElement Summary
        {
            get { return (FrameworkElement)GetValue(SummaryProperty); }
            set { SetValue(SummaryProperty, value); }
        }

        /// <summary>
        /// Registered with OnVisibilityChanged, but that callback has no branch for this property.
        /// A change therefore only updates the stored value that bindings read.
        /// </summary>
        public static readonly DependencyProperty SummaryVisibilityProperty =
                DependencyProperty.Register("SummaryVisibility", typeof(Visibility), typeof(DesignView),
                                            new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));
        public Visibility SummaryVisibility
        {
            get { return (Visibility)GetValue(SummaryVisibilityProperty); }
            set { SetValue(SummaryVisibilityProperty, value); }
        }
        #endregion Summary DependencyProperty

        /// <summary>
        /// Typed as object with no callback; whatever is stored here is read only by the view's
        /// markup, through bindings.
        /// </summary>
        public static readonly DependencyProperty DesignerViewContentProperty =
            DependencyProperty.Register("DesignerViewContent", typeof(object), typeof(DesignView));

        /// <summary>
        /// Registered with a callback that writes the new value back into the same property.
        /// </summary>
        public static readonly DependencyProperty DesignerHeaderContentProperty =
            DependencyProperty.Register("DesignerHeaderContent", typeof(FrameworkElement), typeof(DesignView),
                                        new PropertyMetadata(null, new PropertyChangedCallback(OnDesignerHeaderContentChanged)));

        /// <summary>
        /// Gets or sets the designer view content.
        /// </summary>
        public object DesignerViewContent
        {
            get { return GetValue(DesignerViewContentProperty); }
            set { SetValue(DesignerViewContentProperty, value); }
        }

        public FrameworkElement DesignerHeaderContent
        {
            get { return (FrameworkElement)GetValue(DesignerHeaderContentProperty); }
            set { SetValue(DesignerHeaderContentProperty, value); }
        }

        /// <summary>
        /// SetValue with a value equal to the current one raises no further change, so writing
        /// e.NewValue back here does not call this callback again. Values that are not a
        /// FrameworkElement are written back as null.
        /// </summary>
        private static void OnDesignerHeaderContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null)
            {
                view.DesignerHeaderContent = e.NewValue as FrameworkElement;
            }
        }

        #region Explorer DependencyProperty
        /// <summary>
        /// Pane object for the explorer area. Assigning it runs OnExplorerPaneChanged, which swaps
        /// DefaultExplorerPane in the same way as the designer status pane.
        /// </summary>
        public static readonly DependencyProperty ExplorerPaneProperty =
                DependencyProperty.Register("ExplorerPane", typeof(ExplorerPane), typeof(DesignView),
                                            new PropertyMetadata(null, new PropertyChangedCallback(OnExplorerPaneChanged)));
        public ExplorerPane ExplorerPane
        {
            get { return (ExplorerPane)GetValue(ExplorerPaneProperty); }
            set { SetValue(ExplorerPaneProperty, value); }
        }

        /// <summary>
        /// The four explorer visibility properties default to Visible. They are forwarded through
        /// OnVisibilityChanged only on change, so their defaults are never pushed to the pane.
        /// </summary>
        public static readonly DependencyProperty ExplorerPreviewVisibilityProperty =
                            DependencyProperty.Register("ExplorerPreviewVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ExplorerPreviewVisibility
        {
            get { return (Visibility)GetValue(ExplorerPreviewVisibilityProperty); }
            set { SetValue(ExplorerPreviewVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ExplorerVisibilityProperty =
            DependencyProperty.Register("ExplorerVisibility", typeof(Visibility), typeof(DesignView),
                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));
        public Visibility ExplorerVisibility
        {
            get { return (Visibility)GetValue(ExplorerVisibilityProperty); }
            set { SetValue(ExplorerVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ExplorerPaletteVisibilityProperty =
                            DependencyProperty.Register("ExplorerPaletteVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ExplorerPaletteVisibility
        {
            get { return (Visibility)GetValue(ExplorerPaletteVisibilityProperty); }
            set { SetValue(ExplorerPaletteVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ExplorerToolboxVisibilityProperty =
            DependencyProperty.Register("ExplorerToolboxVisibility", typeof(Visibility), typeof(DesignView),
                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));
        public Visibility ExplorerToolboxVisibility
        {
            get { return (Visibility)GetValue(ExplorerToolboxVisibilityProperty); }
            set { SetValue(ExplorerToolboxVisibilityProperty, value); }
        }

        /// <summary>
        /// Like the other content properties, its metadata default is a single PaneContent shared
        /// by all instances until InitializeExplorerPane replaces it.
        /// </summary>
        public static readonly DependencyProperty ExplorerContentProperty =
            DependencyProperty.Register("ExplorerContent", typeof(PaneContent), typeof(DesignView),
                                        new PropertyMetadata(new PaneContent(), new PropertyChangedCallback(OnExplorerContentChanged)));

        public PaneContent ExplorerContent
        {
            get { return (PaneContent)GetValue(ExplorerContentProperty); }
            set { SetValue(ExplorerContentProperty, value); }
        }

        /// <summary>
        /// The explorer pane that content changes and explorer visibility changes are applied to.
        /// </summary>
        public ExplorerPane DefaultExplorerPane { get; set; } = new ExplorerPane();

        public bool CanResizeExplorer { get; set; }

        /// <summary>
        /// The pane is set before its content so the armed flag absorbs the content callback,
        /// leaving the pane's own content in place.
        /// </summary>
        private void InitializeExplorerPane()
        {
            SetValue(ExplorerPaneProperty, DefaultExplorerPane);
            SetValue(ExplorerContentProperty, DefaultExplorerPane.Content);
        }

        /// <summary>
        /// Makes the new explorer pane current and arms mIsExplorerPaneChanged for the next content
        /// change.
        /// </summary>
        private static void OnExplorerPaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null)
            {
                view.DefaultExplorerPane = e.NewValue as ExplorerPane;
                view.mIsExplorerPaneChanged = true;
            }
        }

        /// <summary>
        /// The first content change after a pane swap only clears the flag. Every later change
        /// clears DefaultExplorerPane and puts the new content into it.
        /// </summary>
        private static void OnExplorerContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null && view.mIsExplorerPaneChanged)
            {
                view.mIsExplorerPaneChanged = false;
                return;
            }

            if (view != null)
            {
                // The pane is cleared before the new content is assigned; a non-PaneContent value
                // is assigned as null.
                view.DefaultExplorerPane.Clear();
                view.DefaultExplorerPane.Content = e.NewValue as PaneContent;
            }
        }
        #endregion Explorer DependencyProperty

        #region PropertyGrid DependencyProperty
        /// <summary>
        /// Pane object for the property grid. It follows the same swap-and-flag pattern as the
        /// other panes, using mIsPropertyGridPaneChanged.
        /// </summary>
        public static readonly DependencyProperty PropertyGridPaneProperty =
                DependencyProperty.Register("PropertyGridPane", typeof(PropertyGridPane), typeof(DesignView),
                                            new PropertyMetadata(null, new PropertyChangedCallback(OnPropertyGridPaneChanged)));
        public PropertyGridPane PropertyGridPane
        {
            get { return (PropertyGridPane)GetValue(PropertyGridPaneProperty); }
            set { SetValue(PropertyGridPaneProperty, value); }
        }

        public static readonly DependencyProperty PropertyGridVisibilityProperty =
            DependencyProperty.Register("PropertyGridVisibility", typeof(Visibility), typeof(DesignView),
                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));
        public Visibility PropertyGridVisibility
        {
            get { return (Visibility)GetValue(PropertyGridVisibilityProperty); }
            set { SetValue(PropertyGridVisibilityProperty, value); }
        }

        /// <summary>
        /// Its metadata default is a shared PaneContent, replaced by the default property grid
        /// pane's content during construction.
        /// </summary>
        public static readonly DependencyProperty PropertyGridContentProperty =
                DependencyProperty.Register("PropertyGridContent", typeof(PaneContent), typeof(DesignView),
                                            new PropertyMetadata(new PaneContent(), new PropertyChangedCallback(OnPropertyGridContentChanged)));

        public PaneContent PropertyGridContent
        {
            get { return (PaneContent)GetValue(PropertyGridContentProperty); }
            set { SetValue(PropertyGridContentProperty, value); }
        }

        public PropertyGridPane DefaultPropertyGridPane { get; set; } = new PropertyGridPane();

        /// <summary>
        /// Pane first, then content, so the content assignment only uses up the flag instead of
        /// clearing the new pane.
        /// </summary>
        private void InitializePropertyGridPane()
        {
            SetValue(PropertyGridPaneProperty, DefaultPropertyGridPane);
            SetValue(PropertyGridContentProperty, DefaultPropertyGridPane.Content);
        }

        /// <summary>
        /// Makes the new property grid pane current and arms the flag so the following content
        /// change is skipped.
        /// </summary>
        private static void OnPropertyGridPaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null)
            {
                view.DefaultPropertyGridPane = e.NewValue as PropertyGridPane;
                view.mIsPropertyGridPaneChanged = true;
            }
        }

        /// <summary>
        /// Either uses up the flag left by a pane swap, or clears the current property grid pane
        /// and hands it the new content.
        /// </summary>
        private static void OnPropertyGridContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null && view.mIsPropertyGridPaneChanged)
            {
                view.mIsPropertyGridPaneChanged = false;
                return;
            }

            if (view != null)
            {
                view.DefaultPropertyGridPane.Clear();
                view.DefaultPropertyGridPane.Content = e.NewValue as PaneContent;
            }
        }
        #endregion PropertyGrid DependencyProperty

        #region Toolbar DependencyProperty
        /// <summary>
        /// Pane object for the toolbar. Its callback replaces DefaultToolbarPane and arms
        /// mIsToolbarPaneChanged.
        /// </summary>
        public static readonly DependencyProperty ToolbarPaneProperty =
                DependencyProperty.Register("ToolbarPane", typeof(ToolbarPane), typeof(DesignView),
                                            new PropertyMetadata(null, new PropertyChangedCallback(OnToolbarPaneChanged)));
        public ToolbarPane ToolbarPane
        {
            get { return (ToolbarPane)GetValue(ToolbarPaneProperty); }
            set { SetValue(ToolbarPaneProperty, value); }
        }

        /// <summary>
        /// Toolbar content. Changes go through OnToolbarContentChanged, which clears the current
        /// toolbar pane and sets this content on it unless a pane swap has just armed the flag.
        /// </summary>
        public static readonly DependencyProperty ToolbarContentProperty =
            DependencyProperty.Register("ToolbarContent", typeof(PaneContent), typeof(DesignView),
                                        new PropertyMetadata(new PaneContent(), new PropertyChangedCallback(OnToolbarContentChanged)));

        public PaneContent ToolbarContent
        {
            get { return (PaneContent)GetValue(ToolbarContentProperty); }
            set { SetValue(ToolbarContentProperty, value); }
        }

        /// <summary>
        /// Each toolbar visibility property maps to one AnchorType region of DefaultToolbarPane in
        /// OnVisibilityChanged. Only changes are forwarded, never the registered defaults.
        /// </summary>
        public static readonly DependencyProperty ToolbarCustomVisibilityProperty =
                            DependencyProperty.Register("ToolbarCustomVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarCustomVisibility
        {
            get { return (Visibility)GetValue(ToolbarCustomVisibilityProperty); }
            set { SetValue(ToolbarCustomVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarCommonVisibilityProperty =
                            DependencyProperty.Register("ToolbarCommonVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarCommonVisibility
        {
            get { return (Visibility)GetValue(ToolbarCommonVisibilityProperty); }
            set { SetValue(ToolbarCommonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarDebuggingVisibilityProperty =
                            DependencyProperty.Register("ToolbarDebuggingVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarDebuggingVisibility
        {
            get { return (Visibility)GetValue(ToolbarDebuggingVisibilityProperty); }
            set { SetValue(ToolbarDebuggingVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarActionVisibilityProperty =
                            DependencyProperty.Register("ToolbarActionVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarActionVisibility
        {
            get { return (Visibility)GetValue(ToolbarActionVisibilityProperty); }
            set { SetValue(ToolbarActionVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarZoomVisibilityProperty =
                            DependencyProperty.Register("ToolbarZoomVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarZoomVisibility
        {
            get { return (Visibility)GetValue(ToolbarZoomVisibilityProperty); }
            set { SetValue(ToolbarZoomVisibilityProperty, value); }
        }

        /// <summary>
        /// Unlike the other toolbar regions, this one defaults to Collapsed. Because defaults are
        /// not forwarded, the pane gets this region's visibility only after a change.
        /// </summary>
        public static readonly DependencyProperty ToolbarEnvironmentOverrideVisibilityProperty =
                            DependencyProperty.Register("ToolbarEnvironmentOverrideVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Collapsed, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarEnvironmentOverrideVisibility
        {
            get { return (Visibility)GetValue(ToolbarEnvironmentOverrideVisibilityProperty); }
            set { SetValue(ToolbarEnvironmentOverrideVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarSettingsVisibilityProperty =
                            DependencyProperty.Register("ToolbarSettingsVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarSettingsVisibility
        {
            get { return (Visibility)GetValue(ToolbarSettingsVisibilityProperty); }
            set { SetValue(ToolbarSettingsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarRunVisibilityProperty =
                            DependencyProperty.Register("ToolbarRunVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarRunVisibility
        {
            get { return (Visibility)GetValue(ToolbarRunVisibilityProperty); }
            set { SetValue(ToolbarRunVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ToolbarTestVisibilityProperty =
                            DependencyProperty.Register("ToolbarTestVisibility", typeof(Visibility), typeof(DesignView),
                                                        new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnVisibilityChanged)));

        public Visibility ToolbarTestVisibility
        {
            get { return (Visibility)GetValue(ToolbarTestVisibilityProperty); }
            set { SetValue(ToolbarTestVisibilityProperty, value); }
        }

        /// <summary>
        /// The toolbar pane that toolbar content and the toolbar visibility properties are applied
        /// to.
        /// </summary>
        public ToolbarPane DefaultToolbarPane { get; set; } = new ToolbarPane();

        /// <summary>
        /// Defaults to false and has no change callback; nothing in this class reacts to it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
                    DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DesignView));
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Pane before content, so the armed flag absorbs the content callback.
        /// </summary>
        private void InitializeToolbarPane()
        {
            SetValue(ToolbarPaneProperty, DefaultToolbarPane);
            SetValue(ToolbarContentProperty, DefaultToolbarPane.Content);
        }

        /// <summary>
        /// Makes the new toolbar pane current and arms the flag for the next ToolbarContent change.
        /// </summary>
        private static void OnToolbarPaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null)
            {
                view.DefaultToolbarPane = e.NewValue as ToolbarPane;
                view.mIsToolbarPaneChanged = true;
            }
        }

        /// <summary>
        /// The first toolbar content change after a pane swap only clears the flag. Later changes
        /// clear the toolbar pane and set the new content.
        /// </summary>
        private static void OnToolbarContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DesignView view = d as DesignView;
            if (view != null && view.mIsToolbarPaneChanged)
            {
                view.mIsToolbarPaneChanged = false;
                return;
            }

            if (view != null)
            {
                view.DefaultToolbarPane.Clear();
                view.DefaultToolbarPane.Content = e.NewValue as PaneContent;
            }
        }
        #endregion Toolbar DependencyProperty

        /// <summary>
        /// Builds the view, attaches the default panes, and schedules the one-time move of designer
        /// content for when the view loads.
        /// </summary>
        public DesignView()
        {
            // Runs before the Initialize*Pane calls, so pane values set in markup have already
            // replaced the Default*Pane properties through their callbacks. The Initialize calls
            // then attach those panes again.
            InitializeComponent();
            // If the pane already holds the value being set, SetValue raises no callback. Only the
            // content assignment then fires, and it uses up a flag armed during markup loading.
            InitializeToolbarPane();
            InitializeExplorerPane();
            InitializePropertyGridPane();
            InitializeDesignerStatusPane();
            // Loaded fires after the first layout pass, by which point the template has normally
            // been applied and the presenter captured.
            Loaded += OnDesignViewLoad;
        }

        /// <summary>
        /// Finds the template part that holds the designer view content so OnDesignViewLoad can
        /// move that content; the result is null if the part is missing or is not a
        /// ContentPresenter.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            mDesignViewContentPresenter = GetTemplateChild("PART_DesignerViewContent") as ContentPresenter;
        }

        /// <summary>
        /// Event handler invoked when designer visibility is changed.
        /// </summary>
        /// <param name="dependencyObject">The sender object.</param>
        /// <param name="e">The event argument.</param>
        private static void OnVisibilityChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // One callback serves every visibility property. It compares e.Property with each
            // registered field and sends the boxed Visibility to the matching pane region.
            DesignView view = dependencyObject as DesignView;
            if (view != null)
            {
                // The ?. calls make the callback do nothing when the target pane is null, for
                // example after a pane property was set to a value of another type.
                if (e.Property == ToolbarCustomVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarCustom, e.NewValue);
                }
                else if (e.Property == ToolbarCommonVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarCommon, e.NewValue);
                }
                else if (e.Property == ToolbarDebuggingVisibilityProperty)
                {
                    // ToolbarDebuggingVisibility controls the ToolbarDebugStep region.
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarDebugStep, e.NewValue);
                }
                else if (e.Property == ToolbarActionVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarAction, e.NewValue);
                }
                else if (e.Property == ToolbarZoomVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarZoom, e.NewValue);
                }
                else if (e.Property == ToolbarEnvironmentOverrideVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarEnvironmentOverride, e.NewValue);
                }
                else if (e.Property == ToolbarSettingsVisibilityProperty)
                {
                    // ToolbarSettingsVisibility controls the ToolbarDebug region.
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarDebug, e.NewValue);
                }
                else if (e.Property == ToolbarRunVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarRun, e.NewValue);
                }
                else if (e.Property == ToolbarTestVisibilityProperty)
                {
                    view.DefaultToolbarPane?.SetVisibility(AnchorType.ToolbarTest, e.NewValue);
                }
                else if (e.Property == ExplorerPreviewVisibilityProperty)
                {
                    // The explorer branches target DefaultExplorerPane. The property grid and
                    // designer status branches below each target their own default pane.
                    view.DefaultExplorerPane?.SetVisibility(AnchorType.ExplorerPreview, e.NewValue);
                }
                else if (e.Property == ExplorerVisibilityProperty)
                {
                    view.DefaultExplorerPane?.SetVisibility(AnchorType.Explorer, e.NewValue);
                }
                else if (e.Property == ExplorerPaletteVisibilityProperty)
                {
                    view.DefaultExplorerPane?.SetVisibility(AnchorType.ExplorerPalette, e.NewValue);
                }
                else if (e.Property == ExplorerToolboxVisibilityProperty)
                {
                    view.DefaultExplorerPane?.SetVisibility(AnchorType.ExplorerToolbox, e.NewValue);
                }
                else if (e.Property == PropertyGridVisibilityProperty)
                {
                    view.DefaultPropertyGridPane?.SetVisibility(AnchorType.PropertyGrid, e.NewValue);
                }
                else if (e.Property == DesignerStatusVisibilityProperty)
                {
                    view.DefaultDesignerStatusPane?.SetVisibility(AnchorType.DesignerStatus, e.NewValue);
                }
            }
        }

        /// <summary>
        /// Event handler invoked when DesignView is loaded.
        /// </summary>
        private void OnDesignViewLoad(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, so the content moves only on the first Loaded event, even if the
            // view is unloaded and loaded again.
            Loaded -= OnDesignViewLoad;

            // With no template part, there is nothing to move and the presenter's content stays
            // where the template put it.
            if (mDesignViewContentPresenter == null)
            {
                return;
            }

            // The content moves only when the host is a DesignViewContentControl. Any other host,
            // or null, leaves the presenter as it is.
            DesignViewContentControl host = DesignerHost as DesignViewContentControl;
            if (host != null)
            {
                // Copies the presenter's content object into the host.
                host.Content = mDesignViewContentPresenter.Content;
                // Collapsing the presenter removes it from layout, so only the host shows the
                // content.
                mDesignViewContentPresenter.Visibility = Visibility.Collapsed;
            }
        }
    }
}
