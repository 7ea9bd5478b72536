// Stands in for Syncfusion.Pdf.Base.dll (Syncfusion Essential PDF): a loaded document and its form fields, with the
// members the product calls. The PDF is read and written with PDFsharp.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.IO;

namespace Syncfusion.Pdf.Parsing
{
    /// <summary>An existing PDF opened for changes.</summary>
    public class PdfLoadedDocument : IDisposable
    {
        private PdfSharp.Pdf.PdfDocument mDocument;
        private PdfLoadedForm mForm;

        public PdfLoadedDocument(Stream file)
        {
            mDocument = PdfReader.Open(file, PdfDocumentOpenMode.Modify);
        }

        public PdfLoadedDocument(string filename)
        {
            mDocument = PdfReader.Open(filename, PdfDocumentOpenMode.Modify);
        }

        public PdfLoadedDocument(byte[] file) : this(new MemoryStream(file))
        {
        }

        public int PageCount => Document.PageCount;

        /// <summary>The pages, to draw on.</summary>
        public PdfLoadedPageCollection Pages => new PdfLoadedPageCollection(Document);

        /// <summary>The interactive form, or null when the document has none.</summary>
        public PdfLoadedForm Form => mForm ?? (Document.AcroForm == null ? null : mForm = new PdfLoadedForm(Document));

        private PdfSharp.Pdf.PdfDocument Document => mDocument ?? throw new ObjectDisposedException(nameof(PdfLoadedDocument));

        public void Save(string filename) => Document.Save(filename);

        public void Save(Stream stream) => Document.Save(stream, false);

        public void Close() => Close(false);

        public void Close(bool completely)
        {
            mDocument?.Close();
            mDocument = null;
            mForm = null;
        }

        public void Dispose() => Close(true);
    }

    public class PdfLoadedPageCollection
    {
        private readonly PdfSharp.Pdf.PdfDocument mDocument;

        internal PdfLoadedPageCollection(PdfSharp.Pdf.PdfDocument document)
        {
            mDocument = document;
        }

        public int Count => mDocument.PageCount;

        public PdfPageBase this[int index] => new PdfPageBase(mDocument.Pages[index]);
    }

    /// <summary>The fields of a loaded document's form.</summary>
    public class PdfLoadedForm
    {
        private readonly PdfSharp.Pdf.PdfDocument mDocument;

        internal PdfLoadedForm(PdfSharp.Pdf.PdfDocument document)
        {
            mDocument = document;
            Fields = new PdfLoadedFormFieldCollection(document.AcroForm);
        }

        public PdfLoadedFormFieldCollection Fields { get; }

        public bool ReadOnly
        {
            get => Fields.All(f => f.ReadOnly);
            set { foreach (var f in Fields) f.ReadOnly = value; }
        }

        /// <summary>Turns the fields into page content: each field keeps its appearance on the page, but the document
        /// no longer has a form to fill.</summary>
        public void FlattenFields()
        {
            foreach (var field in Fields)
            {
                field.ReadOnly = true;
            }
            foreach (var page in mDocument.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null) continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    if (annots.Elements.GetDictionary(i) is PdfDictionary annot && annot.Elements.GetName("/Subtype") == "/Widget")
                    {
                        // flag 4 (print) | 64 (read only) | 128 (locked): shown and printed as it is, not to be changed
                        annot.Elements.SetInteger("/F", 4 | 64 | 128);
                    }
                }
            }
            mDocument.Internals.Catalog.Elements.Remove("/AcroForm");
        }
    }

    public class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
    {
        private readonly List<PdfLoadedField> mFields = new List<PdfLoadedField>();

        internal PdfLoadedFormFieldCollection(PdfAcroForm form)
        {
            if (form == null) return;
            for (int i = 0; i < form.Fields.Count; i++)
            {
                mFields.Add(PdfLoadedField.Wrap(form.Fields[i]));
            }
        }

        public int Count => mFields.Count;

        public PdfLoadedField this[int index] => mFields[index];

        public PdfLoadedField this[string name] => mFields.FirstOrDefault(f => f.Name == name)
            ?? throw new ArgumentException($"No form field is named '{name}'.", nameof(name));

        public IEnumerator<PdfLoadedField> GetEnumerator() => mFields.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A field of a loaded form.</summary>
    public class PdfLoadedField
    {
        internal PdfLoadedField(PdfAcroField field)
        {
            Field = field;
        }

        internal PdfAcroField Field { get; }

        public string Name => Field.Name;

        public bool ReadOnly
        {
            get => Field.ReadOnly;
            set => Field.ReadOnly = value;
        }

        internal static PdfLoadedField Wrap(PdfAcroField field)
        {
            switch (field)
            {
                case PdfTextField text: return new PdfLoadedTextBoxField(text);
                case PdfComboBoxField combo: return new PdfLoadedComboBoxField(combo);
                default: return new PdfLoadedField(field);
            }
        }
    }

    public class PdfLoadedTextBoxField : PdfLoadedField
    {
        internal PdfLoadedTextBoxField(PdfTextField field) : base(field)
        {
        }

        public string Text
        {
            get => ((PdfTextField)Field).Text;
            set => ((PdfTextField)Field).Text = value;
        }
    }

    public class PdfLoadedComboBoxField : PdfLoadedField
    {
        internal PdfLoadedComboBoxField(PdfComboBoxField field) : base(field)
        {
        }

        private PdfComboBoxField Combo => (PdfComboBoxField)Field;

        /// <summary>The choices of the field, from its /Opt array.</summary>
        public PdfLoadedListItemCollection Values
        {
            get
            {
                var items = new PdfLoadedListItemCollection();
                var options = Field.Elements.GetArray("/Opt");
                if (options == null) return items;
                for (int i = 0; i < options.Elements.Count; i++)
                {
                    var option = options.Elements[i];
                    if (option is PdfSharp.Pdf.Advanced.PdfReference reference) option = reference.Value;
                    if (option is PdfArray pair && pair.Elements.Count >= 2)
                    {
                        items.Add(new PdfLoadedListItem(TextOf(pair.Elements[1]), TextOf(pair.Elements[0])));
                    }
                    else
                    {
                        var text = TextOf(option);
                        items.Add(new PdfLoadedListItem(text, text));
                    }
                }
                return items;
            }
        }

        public int SelectedIndex
        {
            get => Combo.SelectedIndex;
            set => Combo.SelectedIndex = value;
        }

        public string SelectedValue
        {
            get
            {
                var index = SelectedIndex;
                var values = Values;
                return index >= 0 && index < values.Count ? values[index].Value : null;
            }
        }

        /// <summary>The selected choice, as a collection of zero or one item.</summary>
        public PdfLoadedListItemCollection SelectedItem
        {
            get
            {
                var result = new PdfLoadedListItemCollection();
                var index = SelectedIndex;
                var values = Values;
                if (index >= 0 && index < values.Count) result.Add(values[index]);
                return result;
            }
        }

        private static string TextOf(PdfItem item)
        {
            switch (item)
            {
                case PdfString s: return s.Value;
                case PdfName n: return n.Value.TrimStart('/');
                default: return item?.ToString();
            }
        }
    }

    public class PdfLoadedListItemCollection : IEnumerable<PdfLoadedListItem>
    {
        private readonly List<PdfLoadedListItem> mItems = new List<PdfLoadedListItem>();

        public int Count => mItems.Count;

        public PdfLoadedListItem this[int index] => mItems[index];

        internal void Add(PdfLoadedListItem item) => mItems.Add(item);

        public IEnumerator<PdfLoadedListItem> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfLoadedListItem
    {
        internal PdfLoadedListItem(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; }
        public string Value { get; }
    }
}

namespace Syncfusion.Pdf
{
    /// <summary>A page of a document: its size in points and the graphics that draw on it (origin at the top left).</summary>
    public class PdfPageBase
    {
        internal PdfPageBase(PdfSharp.Pdf.PdfPage page)
        {
            Page = page;
        }

        internal PdfSharp.Pdf.PdfPage Page { get; }

        public System.Drawing.SizeF Size => new System.Drawing.SizeF((float)Page.Width.Point, (float)Page.Height.Point);

        public Graphics.PdfGraphics Graphics => new Graphics.PdfGraphics(this);
    }

    /// <summary>The page sizes of the library, in points.</summary>
    public static class PdfPageSize
    {
        public static readonly System.Drawing.SizeF A4 = new System.Drawing.SizeF(595, 842);
        public static readonly System.Drawing.SizeF Letter = new System.Drawing.SizeF(612, 792);
    }
}

namespace Syncfusion.Pdf.Graphics
{
    /// <summary>Draws on a page: each call appends to the page's content.</summary>
    public class PdfGraphics
    {
        private readonly PdfPageBase mPage;

        internal PdfGraphics(PdfPageBase page)
        {
            mPage = page;
        }

        public void DrawRectangle(PdfBrush brush, System.Drawing.RectangleF rectangle)
        {
            using (var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(mPage.Page, PdfSharp.Drawing.XGraphicsPdfPageOptions.Append))
            {
                gfx.DrawRectangle(brush.ToXBrush(), rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            }
        }
    }

    public abstract class PdfBrush
    {
        internal abstract PdfSharp.Drawing.XBrush ToXBrush();
    }

    public class PdfSolidBrush : PdfBrush
    {
        public PdfSolidBrush(PdfColor color)
        {
            Color = color;
        }

        public PdfColor Color { get; }

        internal override PdfSharp.Drawing.XBrush ToXBrush() => new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(Color.R, Color.G, Color.B));
    }

    /// <summary>A colour of the PDF library.</summary>
    public struct PdfColor
    {
        public PdfColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}

namespace Syncfusion.Pdf.Interactive
{
    public enum PdfTextAnnotationIcon
    {
        Comment,
        Help,
        Insert,
        Key,
        NewParagraph,
        Note,
        Paragraph,
    }
}
