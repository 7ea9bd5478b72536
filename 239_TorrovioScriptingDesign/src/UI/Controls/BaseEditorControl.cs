/*
 * Defines an abstract WPF code editor control that mirrors a set of bindable properties onto the
 * underlying text editor and keeps the Code property and the editor's Text in step in both
 * directions. A derived class picks the language through Syntax, which the constructor reads to
 * choose a parser. Loading applies the stored settings, looks up a theme service and a command
 * factory through a BindableBase data context, and applies the theme; unloading detaches the text
 * handler and the theme subscription. Text typed by the user flows into Code through
 * OnInputTextChanged, and Code set from outside flows into Text through OnCodeChanged, with the
 * ShouldUpdateText flag stopping the echo between them.
 */
namespace Torrovio.Scripting.Design.UI.Controls
{
    using Alternet.Editor.Wpf;
    using Alternet.Syntax;
    using Alternet.Syntax.Lexer;
    using Alternet.Syntax.Parsers.Advanced;
    using Microsoft.Xaml.Behaviors.Core;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Design.UI.Controls;
    using Torrovio.Core.Shared.Services;
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Studio.Shared;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    public abstract class BaseEditorControl : TextEditor
    {
        /// <summary>
        /// Each dependency property below is pushed onto the matching editor setting by its change
        /// callback, and most of them are also applied in OnLoaded.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(false, OnIsReadOnlyChanged));

        public static readonly DependencyProperty CodeProperty = DependencyProperty.Register("Code", typeof(string), typeof(BaseEditorControl), new PropertyMetadata(string.Empty, OnCodeChanged));

        public static readonly DependencyProperty CodeModifiedProperty = DependencyProperty.Register("CodeModified", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(false, OnCodeModifiedChanged));

        /// <summary>
        /// No default value is given, so this starts at the int default of 0, which both OnLoaded
        /// and OnCodeFontSizeChanged treat as "keep the editor's own font size".
        /// </summary>
        public static readonly DependencyProperty CodeFontSizeProperty = DependencyProperty.Register("CodeFontSize", typeof(int), typeof(BaseEditorControl), new PropertyMetadata(OnCodeFontSizeChanged));

        public static readonly DependencyProperty CodeLineNumbersProperty = DependencyProperty.Register("CodeLineNumbers", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(true, OnCodeLineNumbersChanged));

        public static readonly DependencyProperty CodeLineChangesProperty = DependencyProperty.Register("CodeLineChanges", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(true, OnCodeLineChangesChanged));

        public static readonly DependencyProperty CodeOutliningProperty = DependencyProperty.Register("CodeOutlining", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(true, OnCodeOutliningChanged));

        public static readonly DependencyProperty CodeWordWrapProperty = DependencyProperty.Register("CodeWordWrap", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(true, OnCodeWordWrapChanged));

        public static readonly DependencyProperty CodeScrollbarAnnotationProperty = DependencyProperty.Register("CodeScrollbarAnnotation", typeof(bool), typeof(BaseEditorControl), new PropertyMetadata(true, OnCodeScrollbarAnnotationChanged));

        /// <summary>
        /// The default of 0 never fires the callback; after each jump the callback resets this to
        /// -1, so binding the same line number again still counts as a change.
        /// </summary>
        public static readonly DependencyProperty GoToLineProperty = DependencyProperty.Register("GoToLine", typeof(int), typeof(BaseEditorControl), new PropertyMetadata(0, OnGoToLineChanged));

        /// <summary>
        /// These three are registered as attached properties but are read and written only through
        /// the instance wrappers below; the constructor fills them with commands that open the
        /// editor dialogs.
        /// </summary>
        public static readonly DependencyProperty GotoCommandProperty = DependencyProperty.RegisterAttached(nameof(GotoCommand), typeof(ICommand), typeof(BaseEditorControl));

        public static readonly DependencyProperty FindCommandProperty = DependencyProperty.RegisterAttached(nameof(FindCommand), typeof(ICommand), typeof(BaseEditorControl));

        public static readonly DependencyProperty ReplaceCommandProperty = DependencyProperty.RegisterAttached(nameof(ReplaceCommand), typeof(ICommand), typeof(BaseEditorControl));

        public static readonly DependencyProperty SelectionProcessCommandProperty = DependencyProperty.Register("SelectionProcessCommand", typeof(ICommand), typeof(BaseEditorControl));

        /// <summary>
        /// Set only in OnLoaded when the DataContext is a BindableBase, and cleared again in
        /// OnUnloaded; ApplyTheme and ApplyCustomChanges dereference it without a null check.
        /// </summary>
        private IThemeService mThemeService;

        public BaseEditorControl()
        {
            // Syntax is abstract and is read here during base construction, so the derived
            // override runs before the derived constructor body and must not rely on state that
            // body sets. Text mode leaves Lexer unset, and any other value throws.
            switch (Syntax)
            {
                case SyntaxMode.CSharp:
                    Lexer = new CsParser();
                    break;
                case SyntaxMode.Xml:
                    var xmlParser = new XmlParserWithSchema();
                    // The XML parser alone gets extra options, adding newline conversion and
                    // auto-complete to whatever options it already has.
                    xmlParser.Options |= SyntaxOptions.ConvertNewlines | SyntaxOptions.AutoComplete;
                    Lexer = xmlParser;
                    break;
                case SyntaxMode.Json:
                    Lexer = new JSONParser();
                    break;
                case SyntaxMode.Text:
                    break;
                default:
                    throw new ApplicationException("Invalid syntax mode: " + Syntax);
            }

            HyperText.HighlightHyperText = true;
            BorderThickness = new Thickness(0);
            AllowVerticalEditorSplit = false;
            AllowHorizontalEditorSplit = false;
            GutterVisible = false;
            // Code already defaults to an empty string, so this assignment does not raise
            // OnCodeChanged; the editor text is first filled from Code in OnLoaded.
            Code = string.Empty;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // This subscription is removed and added again in OnLoaded, so the handler stays
            // attached once whether or not the control has been unloaded in between.
            TextChanged += OnInputTextChanged;

            GotoCommand = new ActionCommand(d => DisplayGotoLineDialog());
            FindCommand = new ActionCommand(d => DisplaySearchDialog());
            ReplaceCommand = new ActionCommand(d => DisplayReplaceDialog());
        }

        public abstract SyntaxMode Syntax { get; }

        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }

            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        public string Code
        {
            get
            {
                return (string)GetValue(CodeProperty);
            }

            set
            {
                SetValue(CodeProperty, value);
            }
        }

        public bool CodeModified
        {
            get
            {
                return (bool)GetValue(CodeModifiedProperty);
            }

            set
            {
                SetValue(CodeModifiedProperty, value);
            }
        }

        public int CodeFontSize
        {
            get
            {
                return (int)GetValue(CodeFontSizeProperty);
            }

            set
            {
                SetValue(CodeFontSizeProperty, value);
            }
        }

        public bool CodeLineNumbers
        {
            get
            {
                return (bool)GetValue(CodeLineNumbersProperty);
            }

            set
            {
                SetValue(CodeLineNumbersProperty, value);
            }
        }

        public bool CodeLineChanges
        {
            get
            {
                return (bool)GetValue(CodeLineChangesProperty);
            }

            set
            {
                SetValue(CodeLineChangesProperty, value);
            }
        }

        public bool CodeOutlining
        {
            get
            {
                return (bool)GetValue(CodeOutliningProperty);
            }

            set
            {
                SetValue(CodeOutliningProperty, value);
            }
        }

        public bool CodeWordWrap
        {
            get
            {
                return (bool)GetValue(CodeWordWrapProperty);
            }

            set
            {
                SetValue(CodeWordWrapProperty, value);
            }
        }

        public bool CodeScrollbarAnnotation
        {
            get
            {
                return (bool)GetValue(CodeScrollbarAnnotationProperty);
            }

            set
            {
                SetValue(CodeScrollbarAnnotationProperty, value);
            }
        }

        public int GoToLine
        {
            get
            {
                return (int)GetValue(GoToLineProperty);
            }

            set
            {
                SetValue(GoToLineProperty, value);
            }
        }

        public ICommand GotoCommand
        {
            get
            {
                return (ICommand)GetValue(GotoCommandProperty);
            }

            set
            {
                SetValue(GotoCommandProperty, value);
            }
        }

        public ICommand FindCommand
        {
            get
            {
                return (ICommand)GetValue(FindCommandProperty);
            }

            set
            {
                SetValue(FindCommandProperty, value);
            }
        }

        public ICommand ReplaceCommand
        {
            get
            {
                return (ICommand)GetValue(ReplaceCommandProperty);
            }

            set
            {
                SetValue(ReplaceCommandProperty, value);
            }
        }

        public ICommand SelectionProcessCommand
        {
            get
            {
                return (ICommand)GetValue(SelectionProcessCommandProperty);
            }

            set
            {
                SetValue(SelectionProcessCommandProperty, value);
            }
        }

        /// <summary>
        /// Starts false, so Code values set from outside are not copied into Text until
        /// OnInputTextChanged has run at least once; before that, only OnLoaded copies Code into
        /// Text.
        /// </summary>
        private bool ShouldUpdateText { get; set; }

        /// <summary>
        /// Hook for derived classes, called from the loaded handler after the stored settings have
        /// been applied but before the theme service is looked up, so mThemeService is still unset
        /// when it runs.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Needs mThemeService to be set, which happens only in OnLoaded for a BindableBase data
        /// context; calling it earlier or after unload fails on the null field. ApplyTheme calls it
        /// after the visual theme, so these changes replace what the theme just set.
        /// </summary>
        public virtual void ApplyCustomChanges()
        {
            if (mThemeService.CurrentTheme == ThemeType.Light)
            {
                // The selection colour is read from a named resource as a colour string and turned
                // into a brush; the dark theme keeps the selection brush that its visual theme
                // applied.
                SelectionBrush = (Brush)new BrushConverter().ConvertFrom(mThemeService.GetColorFromResource("TorrovioSkyColorBrush"));
            }

            if (IsReadOnly)
            {
                // A read-only editor gets a solid background from ReadonlyBackColor; clearing
                // IsReadOnly later does not undo this until the theme is applied again.
                Background = new SolidColorBrush(ReadonlyBackColor);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps a single subscription: the constructor has already
            // added it on the first load, and OnUnloaded removed it before any reload.
            TextChanged -= OnInputTextChanged;
            TextChanged += OnInputTextChanged;
            Text = Code;
            // A font size of 0 or below is skipped, so the editor keeps the font size it already
            // has; for example CodeFontSize 14 sets FontSize to 14, while 0 does nothing.
            if (CodeFontSize > 0)
            {
                FontSize = CodeFontSize;
            }
            LineNumbersVisible = CodeLineNumbers;
            LineModificatorsVisible = CodeLineChanges;
            AllowOutlining = CodeOutlining;
            WordWrap = CodeWordWrap;
            this.UseDefaultMenu = false;

            // The same two layouts are set by OnCodeScrollbarAnnotationChanged: with annotations,
            // error and selected-text marks are shown and both scroll bars stay visible; without
            // them, no marks are shown and the scroll bars appear only when needed.
            if (CodeScrollbarAnnotation)
            {
                Scrolling.Annotations.EnabledAnnotationKinds = ScrollBarAnnotationKinds.Error | ScrollBarAnnotationKinds.SelectedText;
                VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else
            {
                Scrolling.Annotations.EnabledAnnotationKinds = ScrollBarAnnotationKinds.None;
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            }

            OnLoaded();

            // Get theme from service
            var bindable = DataContext as BindableBase;
            // Without a BindableBase data context no theme service is set, so no theme is applied,
            // SelectionProcessCommand stays unset and ThemeChanged is not handled.
            if (bindable != null)
            {
                mThemeService = bindable.ServiceProvider.GetService<IThemeService>(true);
                mThemeService.ThemeChanged += ThemeService_ThemeChanged;

                // The null-conditional calls leave SelectionProcessCommand null if the service
                // provider or the command factory is missing, rather than throwing.
                SelectionProcessCommand = bindable.ServiceProvider?.GetInstance<ICommandFactory>()?.CreateCommand(SelectionProcessExecute, SelectionProcessCanExecute);

                ApplyTheme();
            }
        }

        private void ThemeService_ThemeChanged(object sender, EventArgs e)
        {
            ApplyTheme();
        }

        /// <summary>
        /// Only Light and Dark map to a visual theme; any other value skips that step, but
        /// ApplyCustomChanges still runs.
        /// </summary>
        private void ApplyTheme()
        {
            switch (mThemeService.CurrentTheme)
            {
                case ThemeType.Light:
                    ApplyTheme(new LightVisualTheme());
                    break;
                case ThemeType.Dark:
                    ApplyTheme(new DarkVisualTheme());
                    break;
            }

            ApplyCustomChanges();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Loaded and Unloaded stay attached, so a later reload runs setup again and reattaches
            // the theme service and the text handler.
            TextChanged -= OnInputTextChanged;

            if (mThemeService != null)
            {
                mThemeService.ThemeChanged -= ThemeService_ThemeChanged;
                mThemeService = null;
            }
        }

        /// <summary>
        /// Clearing the flag while writing Code stops OnCodeChanged from copying the same text
        /// straight back into the editor. For example, typing "ab" sets Code to "ab" without
        /// touching Text; after that the flag is true again, so a later Code of "x" from a binding
        /// is copied into Text.
        /// </summary>
        private void OnInputTextChanged(object sender, EventArgs e)
        {
            ShouldUpdateText = false;
            Code = Text;
            ShouldUpdateText = true;
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.ReadOnly = newValue;
            }
        }

        /// <summary>
        /// Returns early while OnInputTextChanged is writing Code, and also before
        /// OnInputTextChanged has run for the first time, because the flag starts false.
        /// </summary>
        private static void OnCodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                if (!control.ShouldUpdateText)
                {
                    return;
                }

                control.Text = control.Code;
            }
        }

        /// <summary>
        /// This only pushes the value into the editor's source; the editor's own Modified state is
        /// never written back into CodeModified here.
        /// </summary>
        private static void OnCodeModifiedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.Source.Modified = newValue;
            }
        }

        private static void OnCodeFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                int newValue = (int)e.NewValue;
                if (newValue > 0)
                {
                    control.FontSize = newValue;
                }
            }
        }

        /// <summary>
        /// This and the next three callbacks copy the new bool onto one editor setting each, so a
        /// change after load takes effect straight away, and OnLoaded sets the same values again on
        /// each load.
        /// </summary>
        private static void OnCodeLineNumbersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.LineNumbersVisible = newValue;
            }
        }

        private static void OnCodeLineChangesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.LineModificatorsVisible = newValue;
            }
        }

        private static void OnCodeOutliningChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.AllowOutlining = newValue;
            }
        }

        private static void OnCodeWordWrapChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                bool newValue = (bool)e.NewValue;
                control.WordWrap = newValue;
            }
        }

        /// <summary>
        /// Unlike OnLoaded, this callback also invalidates the annotations, so the scroll bar marks
        /// are redrawn at once for the new setting.
        /// </summary>
        private static void OnCodeScrollbarAnnotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                if ((bool)e.NewValue)
                {
                    control.Scrolling.Annotations.EnabledAnnotationKinds = ScrollBarAnnotationKinds.Error | ScrollBarAnnotationKinds.SelectedText;
                    control.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                    control.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
                }
                else
                {
                    control.Scrolling.Annotations.EnabledAnnotationKinds = ScrollBarAnnotationKinds.None;
                    control.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    control.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                }

                control.Scrolling.Annotations.Invalidate();
            }
        }

        private static void OnGoToLineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is BaseEditorControl control)
            {
                // -1 is the reset value written below, so the nested change it causes does
                // nothing.
                if ((int)e.NewValue != -1)
                {
                    control.MoveToLine((int)e.NewValue);

                    // The post-decrement test passes for i from 30 down to 0, so ScrollLineDown
                    // runs 31 times after the caret moves, scrolling the view by that many lines.
                    var i = 30;
                    while (i-- >= 0)
                    {
                        control.ScrollLineDown();
                    }

                    // Resetting through SetValue runs this callback again with -1, which returns
                    // at once, and lets a later binding of the same line number count as a new
                    // change.
                    d.SetValue(GoToLineProperty, -1);
                }
            }
        }

        /// <summary>
        /// The parameter is cast straight to CommandType, so callers pass a CommandType value; null
        /// and any command not listed below report that the command cannot run.
        /// </summary>
        private bool SelectionProcessCanExecute(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            // Cut, copy and paste ask the selection whether they can run, and undo and redo ask
            // the text source, so the answer follows the editor's current state.
            switch ((CommandType)parameter)
            {
                case CommandType.SelectAll:
                    return true;
                case CommandType.Cut:
                    return Selection.CanCut();
                case CommandType.Copy:
                    return Selection.CanCopy();
                case CommandType.Paste:
                    return Selection.CanPaste();
                case CommandType.Redo:
                    return Source.CanRedo();
                case CommandType.Undo:
                    return Source.CanUndo();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors SelectionProcessCanExecute case for case; a null parameter or a command not
        /// listed here does nothing.
        /// </summary>
        private void SelectionProcessExecute(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            switch ((CommandType)parameter)
            {
                case CommandType.SelectAll:
                    Selection.SelectAll();
                    break;
                case CommandType.Cut:
                    Selection.Cut();
                    break;
                case CommandType.Copy:
                    Selection.Copy();
                    break;
                case CommandType.Paste:
                    Selection.Paste();
                    break;
                case CommandType.Undo:
                    Source.Undo(false);
                    break;
                case CommandType.Redo:
                    Source.Redo();
                    break;
            }
        }
    }
}
