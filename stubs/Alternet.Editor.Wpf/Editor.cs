// Stands in for the AlterNET Studio code editor for WPF (Alternet.Editor.Wpf, Alternet.Syntax*), a paid control that
// no registry here serves. A small working replacement on the WPF text box: editing, selection and clipboard,
// undo and redo, word wrap, find / replace / go-to-line prompts and light and dark themes. Syntax parsers are
// kept as the editor's Lexer; this stand-in colours no syntax.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Alternet.Syntax;

namespace Alternet.Syntax
{
    [Flags]
    public enum SyntaxOptions
    {
        None = 0,
        Outline = 1,
        SmartIndent = 2,
        CodeCompletion = 4,
        AutoComplete = 8,
        ConvertNewlines = 16,
    }

    /// <summary>A parser that the editor uses for a language.</summary>
    public interface ISyntaxParser
    {
        SyntaxOptions Options { get; set; }
    }

    public abstract class SyntaxParser : ISyntaxParser
    {
        public SyntaxOptions Options { get; set; }
    }
}

namespace Alternet.Syntax.Lexer
{
    /// <summary>A parser that only splits text into tokens.</summary>
    public class Lexer : SyntaxParser
    {
    }
}

namespace Alternet.Syntax.Parsers.Advanced
{
    public class CsParser : SyntaxParser { }
    public class JSONParser : SyntaxParser { }

    public class XmlParserWithSchema : SyntaxParser
    {
        public string Schema { get; set; }
    }
}

namespace Alternet.Editor
{
    /// <summary>The editor's selection and clipboard operations.</summary>
    public interface ISelection
    {
        bool CanCopy();
        bool CanCut();
        bool CanPaste();
        void Copy();
        void Cut();
        void Paste();
        void SelectAll();
    }

    /// <summary>The editor's text and its undo history.</summary>
    public interface ITextSource
    {
        bool Modified { get; set; }
        bool CanUndo();
        bool CanRedo();
        void Undo(bool group);
        void Redo();
    }
}

namespace Alternet.Editor.Wpf
{
    using Alternet.Editor;

    [Flags]
    public enum ScrollBarAnnotationKinds
    {
        None = 0,
        Error = 1,
        Warning = 2,
        SelectedText = 4,
        Bookmark = 8,
    }

    public abstract class VisualTheme
    {
        public abstract Color Background { get; }
        public abstract Color Foreground { get; }
    }

    public class LightVisualTheme : VisualTheme
    {
        public override Color Background => Colors.White;
        public override Color Foreground => Colors.Black;
    }

    public class DarkVisualTheme : VisualTheme
    {
        public override Color Background => Color.FromRgb(0x1E, 0x1E, 0x1E);
        public override Color Foreground => Color.FromRgb(0xDC, 0xDC, 0xDC);
    }

    public class ScrollBarAnnotations
    {
        public ScrollBarAnnotationKinds EnabledAnnotationKinds { get; set; }
        public void Invalidate() { }
    }

    public class ScrollingSettings
    {
        public ScrollBarAnnotations Annotations { get; } = new ScrollBarAnnotations();
    }

    public class HyperTextSettings
    {
        public bool HighlightHyperText { get; set; }
    }

    /// <summary>A code editor.</summary>
    public class TextEditor : TextBox
    {
        public TextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Selection = new TextBoxSelection(this);
            Source = new TextBoxSource(this);
            TextChanged += (s, e) => ((TextBoxSource)Source).Modified = true;
        }

        public ISelection Selection { get; }
        public ITextSource Source { get; }
        public ISyntaxParser Lexer { get; set; }
        public ScrollingSettings Scrolling { get; } = new ScrollingSettings();
        public HyperTextSettings HyperText { get; } = new HyperTextSettings();
        public Color ReadonlyBackColor { get; set; } = Color.FromRgb(0xF0, 0xF0, 0xF0);
        public bool GutterVisible { get; set; } = true;
        public bool LineNumbersVisible { get; set; }
        public bool LineModificatorsVisible { get; set; }
        public bool AllowOutlining { get; set; }
        public bool AllowHorizontalEditorSplit { get; set; }
        public bool AllowVerticalEditorSplit { get; set; }

        /// <summary>When false, the text box's own context menu stays shut (a menu the caller sets still opens).</summary>
        public bool UseDefaultMenu { get; set; } = true;

        /// <summary>The editor's read-only state (the text box's).</summary>
        public bool ReadOnly
        {
            get => base.IsReadOnly;
            set => base.IsReadOnly = value;
        }

        /// <summary>Moves the caret to the start of the given line (0-based) and brings it into view.</summary>
        public void MoveToLine(int line)
        {
            if (line < 0 || line >= LineCount) return;
            CaretIndex = GetCharacterIndexFromLineIndex(line);
            ScrollToLine(line);
        }

        /// <summary>Scrolls the view one line down.</summary>
        public void ScrollLineDown() => LineDown();

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            if (!UseDefaultMenu && ContextMenu == null)
            {
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }

        public bool WordWrap
        {
            get => TextWrapping != TextWrapping.NoWrap;
            set => TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
        }

        public void ApplyTheme(VisualTheme theme)
        {
            Background = new SolidColorBrush(theme.Background);
            Foreground = new SolidColorBrush(theme.Foreground);
        }

        /// <summary>Asks for a text and selects its next occurrence after the caret.</summary>
        public void DisplaySearchDialog()
        {
            var find = Prompt("Find", SelectedText);
            if (!string.IsNullOrEmpty(find)) FindNext(find);
        }

        /// <summary>Asks for a text and its replacement, and replaces every occurrence.</summary>
        public void DisplayReplaceDialog()
        {
            var find = Prompt("Find what", SelectedText);
            if (string.IsNullOrEmpty(find)) return;
            var replacement = Prompt("Replace with", string.Empty);
            if (replacement != null) Text = Text.Replace(find, replacement);
        }

        /// <summary>Asks for a line number and moves the caret there.</summary>
        public void DisplayGotoLineDialog()
        {
            var answer = Prompt($"Line number (1 - {LineCount})", (GetLineIndexFromCharacterIndex(CaretIndex) + 1).ToString());
            if (int.TryParse(answer, out var line) && line >= 1 && line <= LineCount)
            {
                CaretIndex = GetCharacterIndexFromLineIndex(line - 1);
                ScrollToLine(line - 1);
                Focus();
            }
        }

        private bool FindNext(string text)
        {
            int start = Text.IndexOf(text, CaretIndex + SelectionLength, StringComparison.CurrentCultureIgnoreCase);
            if (start < 0) start = Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase);
            if (start < 0) return false;
            Select(start, text.Length);
            Focus();
            return true;
        }

        private string Prompt(string label, string initial)
        {
            var input = new TextBox { Text = initial ?? string.Empty, Margin = new Thickness(8) };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(8) };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(8, 8, 8, 0) });
            panel.Children.Add(input);
            panel.Children.Add(ok);
            var window = new Window
            {
                Title = label,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                MinWidth = 300,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Window.GetWindow(this),
            };
            ok.Click += (s, e) => window.DialogResult = true;
            return window.ShowDialog() == true ? input.Text : null;
        }

        private sealed class TextBoxSelection : ISelection
        {
            private readonly TextEditor mEditor;
            public TextBoxSelection(TextEditor editor) { mEditor = editor; }
            public bool CanCopy() => mEditor.SelectionLength > 0;
            public bool CanCut() => mEditor.SelectionLength > 0 && !mEditor.IsReadOnly;
            public bool CanPaste() => !mEditor.IsReadOnly && Clipboard.ContainsText();
            public void Copy() => mEditor.Copy();
            public void Cut() => mEditor.Cut();
            public void Paste() => mEditor.Paste();
            public void SelectAll() => mEditor.SelectAll();
        }

        private sealed class TextBoxSource : ITextSource
        {
            private readonly TextEditor mEditor;
            public TextBoxSource(TextEditor editor) { mEditor = editor; }
            public bool Modified { get; set; }
            public bool CanUndo() => mEditor.CanUndo;
            public bool CanRedo() => mEditor.CanRedo;
            public void Undo(bool group) => mEditor.Undo();
            public void Redo() => mEditor.Redo();
        }
    }
}
