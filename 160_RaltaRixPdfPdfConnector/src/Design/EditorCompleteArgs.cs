/*
 * Event data holding an edited item, whether the editor should stay open, and the related list box
 * entry, all set once by the constructor and read-only afterward.
 */
using System;
using System.Windows.Controls;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    public class EditorCompleteArgs<T> : EventArgs
    {
        public T Item { get; }

        public bool KeepEditorOpen { get; }

        public ListBoxItem AssociatedListItem { get; }

        public EditorCompleteArgs(T item, bool keepEditorOpen, ListBoxItem associatedListItem)
        {
            Item = item;
            KeepEditorOpen = keepEditorOpen;
            AssociatedListItem = associatedListItem;
        }
    }
}
