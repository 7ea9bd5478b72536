using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using PdfiumViewer;
using RaltaRix.Pdf.PdfConnector.UI;
using DrawingColor = System.Drawing.Color;
using PointF = System.Drawing.PointF;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>A highlight of the editor's PDF view that the user moved or resized, in page units (origin at the bottom left).</summary>
    public class HighlightEventArgs : EventArgs
    {
        public HighlightEventArgs(int pageNumber, float left, float top, float right, float bottom, object tag)
        {
            PageNumber = pageNumber;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            Tag = tag;
        }

        public int PageNumber { get; }
        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
        public object Tag { get; }
    }

    /// <summary>
    /// The document type editor: the document type's PDF on the left, its name and its values (form fields and
    /// landmarks) on the right. The item wizards and dialogs it opens highlight areas of the PDF through it, take the
    /// text the user selects there, and check the names they give against the other items.
    /// </summary>
    public class DocumentTypeEditorForm : Window
    {
        private class Highlight
        {
            public int PageNumber;
            public float Left, Top, Right, Bottom;
            public DrawingColor Color, Border;
            public object Tag;
        }

        private readonly PdfConnector mConnector;
        private readonly PdfiumViewer.PdfViewer mViewer;
        private readonly TextBox mName;
        private readonly TreeView mTree;
        private readonly List<DocumentTypeValue> mValues;
        private readonly List<TextIdentifier> mTextIdentifiers;
        private readonly List<Highlight> mHighlights = new List<Highlight>();
        private EventHandler<HighlightEventArgs> mHighlightMoved;
        private EventHandler<HighlightEventArgs> mHighlightResized;
        private EventHandler<TextSelectedEventArgs> mTextSelected;

        private DocumentTypeEditorForm(PdfConnector connector, DocumentType documentType, bool isNew)
        {
            mConnector = connector;
            Title = "Document Type Editor";
            Width = 1024;
            Height = 768;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // A new document type starts with the form fields of its PDF; an existing one edits copies of its values.
            mValues = isNew || documentType.AllValuesList == null
                ? connector.Pages.SelectMany(p => p.PdfFormFields).Cast<DocumentTypeValue>().ToList()
                : documentType.AllValuesList.ToList();
            mTextIdentifiers = (documentType.AllTextIdentifiers ?? new List<TextIdentifier>()).Select(t => new TextIdentifier(t)).ToList();

            mViewer = new PdfiumViewer.PdfViewer();
            mViewer.Document = PdfiumViewer.PdfDocument.Load((string)connector.FileName);
            mViewer.Renderer.HasFormFields = connector.HasFormFields;
            mViewer.Renderer.SelectionChanged += Renderer_SelectionChanged;
            mViewer.Renderer.TextSelected += (s, e) => mTextSelected?.Invoke(this, e);

            mName = new TextBox { Text = documentType.Site?.Name ?? "DocumentType", Margin = new Thickness(0, 0, 0, 4) };
            mTree = new TreeView();
            foreach (var value in mValues)
                mTree.Items.Add(new TreeViewItem { Header = value.FriendlyName, Tag = value });

            var ok = new Button { Content = "OK", Width = 80, IsDefault = true, Margin = new Thickness(0, 0, 8, 0) };
            var cancel = new Button { Content = "Cancel", Width = 80, IsCancel = true };
            ok.Click += (s, e) => { if (IsValidName(mName.Text, out string error)) DialogResult = true; else MessageBox.Show(error, Title); };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var side = new DockPanel { Margin = new Thickness(8) };
            DockPanel.SetDock(mName, Dock.Top);
            DockPanel.SetDock(buttons, Dock.Bottom);
            side.Children.Add(mName);
            side.Children.Add(buttons);
            side.Children.Add(mTree);

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
            var host = new WindowsFormsHost { Child = mViewer };
            Grid.SetColumn(side, 1);
            grid.Children.Add(host);
            grid.Children.Add(side);
            Content = grid;
        }

        /// <summary>Edits the document type in the editor: OK gives its name and values, Cancel leaves it as it was.</summary>
        public static FormResult EditDocumentType(PdfConnector connector, DocumentType documentType, out string name, bool isNew, out List<DocumentTypeValue> allFields)
        {
            var form = new DocumentTypeEditorForm(connector, documentType, isNew);
            if (form.ShowDialog() != true)
            {
                name = null;
                allFields = null;
                return FormResult.Cancel;
            }
            name = form.mName.Text;
            allFields = form.mValues;
            documentType.AllTextIdentifiers = form.mTextIdentifiers;
            return FormResult.Ok;
        }

        #region Names
        /// <summary>A name is valid when it is an identifier: a letter or underscore, then letters, digits or underscores.</summary>
        private static bool IsValidName(string name, out string errorMessage)
        {
            errorMessage = null;
            if (string.IsNullOrWhiteSpace(name))
                errorMessage = "The name cannot be empty.";
            else if (!(char.IsLetter(name[0]) || name[0] == '_') || !name.All(c => char.IsLetterOrDigit(c) || c == '_'))
                errorMessage = "The name '" + name + "' must start with a letter or '_' and hold only letters, digits and '_'.";
            return errorMessage == null;
        }

        private bool IsValueNameTaken(string name, DocumentTypeValue except) =>
            mValues.Any(v => v != except && string.Equals(v.FriendlyName, name, StringComparison.OrdinalIgnoreCase));

        public bool IsValidFieldName(string name, TreeViewItem node, out string errorMessage)
        {
            if (!IsValidName(name, out errorMessage))
                return false;
            if (IsValueNameTaken(name, node?.Tag as DocumentTypeValue))
            {
                errorMessage = "Another item is already named '" + name + "'.";
                return false;
            }
            return true;
        }

        public bool IsValidDocumentTypeValueName(string name, Landmark editing, out string errorString)
        {
            if (!IsValidName(name, out errorString))
                return false;
            if (IsValueNameTaken(name, editing))
            {
                errorString = "Another item is already named '" + name + "'.";
                return false;
            }
            return true;
        }

        /// <summary>Puts the document type's name before an item's name, so items of different document types keep apart.</summary>
        public void ApplyNamePrefix(IDocumentTypeItem item)
        {
            string prefix = mName.Text + "_";
            if (!(item.FriendlyName ?? string.Empty).StartsWith(prefix, StringComparison.Ordinal))
                item.FriendlyName = prefix + item.FriendlyName;
        }

        private static string Unique(string name, Func<string, bool> taken)
        {
            if (!taken(name))
                return name;
            int number = 1;
            while (taken(name + number))
                number++;
            return name + number;
        }

        public string GetUniqueTextIdentifierName(string name, TextIdentifier editing) => Unique(name, n => !IsTextIdentifierNameAvailable(n, editing));

        public string GetUniqueLandmarkName(string name, Landmark editing) => Unique(name, n => IsValueNameTaken(n, editing));

        public bool IsTextIdentifierNameAvailable(string name, TextIdentifier editing) =>
            !mTextIdentifiers.Any(t => t != editing && string.Equals(t.FriendlyName, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>A text identifier is available when no other one searches the same text the same way.</summary>
        public bool IsTextIdentifierAvailable(string searchText, MatchingStrategy matchingStrategy, TextIdentifier editing) =>
            !mTextIdentifiers.Any(t => t != editing && t.SearchText == searchText && t.MatchingStrategy == matchingStrategy);
        #endregion

        #region Highlights and selection
        public void ClearHighlights()
        {
            mHighlights.Clear();
            mViewer.Renderer.ClearHighlights();
        }

        private void ShowHighlight(Highlight highlight, bool scrollTo)
        {
            mHighlights.Add(highlight);
            mViewer.Renderer.SetHighlight(highlight.PageNumber - 1, new PointF(highlight.Left, highlight.Top), new PointF(highlight.Right, highlight.Bottom),
                highlight.Color, highlight.Border, scrollTo);
        }

        public void AddHighlight(IDocumentTypeItem item, bool scrollTo)
        {
            AddHighlight(item.PageNumber, item.Left, item.Top, item.Right, item.Bottom, item, scrollTo);
        }

        public void AddHighlight(int pageNumber, float left, float top, float right, float bottom, object tag, bool scrollTo)
        {
            ShowHighlight(new Highlight
            {
                PageNumber = pageNumber, Left = left, Top = top, Right = right, Bottom = bottom, Tag = tag,
                Color = DrawingColor.FromArgb(FormResources.HIGHLIGHT_COLOR), Border = DrawingColor.FromArgb(FormResources.HIGHLIGHT_BORDER_COLOR)
            }, scrollTo);
        }

        /// <summary>Shows the landmark's prompt and value areas; with modifications on, the value area is the one a selection moves or resizes.</summary>
        public void ToggleLandmarkHighlight(Landmark landmark, bool showPrompt, bool showValue, bool enableModifications)
        {
            if (showPrompt)
                AddHighlight(landmark, false);
            var value = showValue ? landmark.GetValueRect(true) : null;
            if (value != null)
            {
                ShowHighlight(new Highlight
                {
                    PageNumber = landmark.PageNumber, Left = (float)value.Left, Top = (float)value.Top, Right = (float)value.Right, Bottom = (float)value.Bottom,
                    Tag = enableModifications ? landmark : null,
                    Color = DrawingColor.FromArgb(FormResources.VALUE_HIGHLIGHT_COLOR), Border = DrawingColor.FromArgb(FormResources.VALUE_HIGHLIGHT_BORDER_COLOR)
                }, false);
            }
            if (!enableModifications)
                DisableHighlightModification();
        }

        public void ScrollToAreaIfNotVisible(IDocumentTypeItem item)
        {
            int page = item.PageNumber - 1;
            double height = page >= 0 && page < mConnector.Pages.Length ? mConnector.Pages[page].InternalHeight : 0;
            if (!mViewer.Renderer.IsAreaVisible(page, item.Left, height - item.Top, item.Right, height - item.Bottom))
                mViewer.Renderer.PositionToPage(page, (int)(height - item.Top), (int)item.Left);
        }

        /// <summary>While on, the area the user selects becomes the last highlight's new place: resized when its size changed, else moved.</summary>
        public void EnableHighlightModification(EventHandler<HighlightEventArgs> moved, EventHandler<HighlightEventArgs> resized)
        {
            mHighlightMoved = moved;
            mHighlightResized = resized;
            mViewer.Renderer.SelectMode = true;
        }

        public void DisableHighlightModification()
        {
            mHighlightMoved = null;
            mHighlightResized = null;
            mViewer.Renderer.SelectMode = mTextSelected != null;
        }

        public void EnableTextSelection(EventHandler<TextSelectedEventArgs> textSelected) => EnableTextSelection(textSelected, false);

        public void EnableTextSelection(EventHandler<TextSelectedEventArgs> textSelected, bool clearSelection)
        {
            if (clearSelection)
                mViewer.Renderer.ClearSelectionRect();
            mTextSelected = textSelected;
            mViewer.Renderer.SelectMode = true;
        }

        public void DisableTextSelection()
        {
            mTextSelected = null;
            mViewer.Renderer.ClearSelectionRect();
            mViewer.Renderer.SelectMode = mHighlightMoved != null;
        }

        private void Renderer_SelectionChanged(object sender, TextSelectedEventArgs e)
        {
            var highlight = mHighlights.LastOrDefault();
            if (mHighlightMoved == null || highlight == null)
                return;
            var args = new HighlightEventArgs(e.PageNumber + 1, (float)e.Left, (float)e.Top, (float)e.Right, (float)e.Bottom, highlight.Tag);
            bool sameSize = Math.Abs((e.Right - e.Left) - (highlight.Right - highlight.Left)) < 1 && Math.Abs(Math.Abs(e.Top - e.Bottom) - Math.Abs(highlight.Top - highlight.Bottom)) < 1;
            (sameSize ? mHighlightMoved : mHighlightResized)?.Invoke(this, args);
        }
        #endregion
    }
}
