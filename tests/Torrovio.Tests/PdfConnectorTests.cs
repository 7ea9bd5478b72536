using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using RaltaRix.ComponentModel;
using RaltaRix.Pdf.PdfConnector;
using Xunit;

namespace Torrovio.Tests
{
    public class PdfConnectorTests
    {
        // PDFsharp finds fonts by itself only under Windows; a text field's appearance needs one (Courier New). Here
        // any TrueType font of the system stands in.
        private class SystemFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo("system");

            public byte[] GetFont(string faceName) => File.ReadAllBytes(Directory.EnumerateFiles("/usr/share/fonts", "*.ttf", SearchOption.AllDirectories)
                .OrderBy(f => Path.GetFileName(f) == "DejaVuSans.ttf" ? 0 : 1).First());
        }

        static PdfConnectorTests()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix && GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new SystemFontResolver();
        }

        // A one-page PDF showing "Invoice 42" (or the given text) with two text fields: Name (filled with "Ann") and City (empty).
        private static string MakeForm(string text = "BT /F1 12 Tf 72 720 Td (Invoice 42) Tj ET")
        {
            string file = Path.Combine(Path.GetTempPath(), "pdfform-" + Guid.NewGuid().ToString("N") + ".pdf");
            var doc = new PdfDocument();
            var page = doc.AddPage();
            var font = new PdfDictionary(doc);
            font.Elements["/Type"] = new PdfName("/Font");
            font.Elements["/Subtype"] = new PdfName("/Type1");
            font.Elements["/BaseFont"] = new PdfName("/Helvetica");
            doc.Internals.AddObject(font);
            var fonts = new PdfDictionary(doc);
            fonts.Elements["/F1"] = font.Reference;
            page.Resources.Elements["/Font"] = fonts;
            var content = new PdfDictionary(doc);
            content.CreateStream(Encoding.ASCII.GetBytes(text));
            doc.Internals.AddObject(content);
            page.Elements["/Contents"] = content.Reference;
            PdfDictionary Field(string name, string value, double x)
            {
                var field = new PdfDictionary(doc);
                field.Elements["/FT"] = new PdfName("/Tx");
                field.Elements["/T"] = new PdfString(name);
                field.Elements["/V"] = new PdfString(value);
                field.Elements["/Type"] = new PdfName("/Annot");
                field.Elements["/Subtype"] = new PdfName("/Widget");
                field.Elements["/Rect"] = new PdfRectangle(new XPoint(x, 650), new XPoint(x + 150, 670));
                field.Elements["/P"] = page.Reference;
                doc.Internals.AddObject(field);
                return field;
            }
            var name = Field("Name", "Ann", 72);
            var city = Field("City", "", 300);
            page.Elements["/Annots"] = new PdfArray(doc, name.Reference, city.Reference);
            var form = new PdfDictionary(doc);
            form.Elements["/Fields"] = new PdfArray(doc, name.Reference, city.Reference);
            doc.Internals.AddObject(form);
            doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
            doc.Save(file);
            return file;
        }

        private static PdfConnector Open(string file)
        {
            var connector = new PdfConnector();
            connector.OnInitializationComplete(null);
            connector.FileName = new ExpandableFilePath(file);
            return connector;
        }

        [Fact]
        public void APdfsTextAndFormFieldsAreReadAndAFieldIsFilled()
        {
            string file = MakeForm(), output = file.Replace(".pdf", "-out.pdf");
            try
            {
                using (var connector = Open(file))
                {
                    Assert.True(connector.IsOpen);
                    Assert.Contains("Invoice 42", connector.Text);
                    Assert.True(connector.FindPage("Invoice", out int pageNumber));
                    Assert.Equal(1, pageNumber);
                    var page = connector.Pages[0];
                    Assert.Equal(new[] { "Name", "City" }, page.PdfFormFields.Select(f => f.FieldName));
                    Assert.True(connector.HasFormFields);
                    Assert.Equal("Ann", page.PdfSegments.Single(s => s.FieldName == "Name").Text);

                    // Redaction goes through the Syncfusion copy and back; the document stays usable.
                    Assert.True(connector.RedactRectangle(1, 70, 735, 150, 718));
                    Assert.Equal(1, connector.PageCount);

                    // Plain text is read only; a field's segment fills the field.
                    var text = page.PdfSegments.Single(s => s.Text == "Invoice 42");
                    Assert.Throws<ReadOnlyException>(() => text.Text = "x");
                    page.PdfSegments.Single(s => s.FieldName == "City").Text = "Oslo";
                    connector.OutputName = new ExpandableFilePath(output);
                    Assert.True(connector.Save());
                }
                using (var filled = Open(output))
                {
                    Assert.Equal("Oslo", filled.Pages[0].PdfSegments.Single(s => s.FieldName == "City").Text);
                    Assert.Equal("Ann", filled.Pages[0].PdfSegments.Single(s => s.FieldName == "Name").Text);
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(output);
            }
        }

        [Fact]
        public void AnAnnotationIsFoundByItsTypeAndValuesWantADetectedDocumentType()
        {
            string file = MakeForm();
            try
            {
                using (var connector = Open(file))
                {
                    Assert.True(connector.Annotate(AnnotationType.Highlight, 1, "seen", 72, 132, 732, 720, System.Drawing.Color.Yellow));
                    Assert.True(connector.Annotate(AnnotationType.Text, 1, "note", 300, 320, 732, 720, System.Drawing.Color.Yellow));
                    Assert.True(connector.GetAnnotation(AnnotationType.Text, out var note));
                    Assert.Equal(AnnotationType.Text, note.AnnotationType);

                    // No document type is loaded, so none is detected.
                    Assert.False(connector.GetValues(out DataTable values, out string documentType));
                    Assert.Equal(string.Empty, documentType);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A landmark not marked for redaction redacts nothing and leaves no Syncfusion copy open behind it.
        [Fact]
        public void ALandmarkNotForRedactionLeavesNoSyncfusionCopyOpen()
        {
            string file = MakeForm();
            try
            {
                using (var connector = Open(file))
                {
                    typeof(PdfConnector).GetProperty("DetectedDocumentTypes").SetValue(connector, new[] { new DocumentType() });
                    var landmark = new TextLandmark { ForRedaction = false };
                    typeof(DocumentTypeValue).GetField("mConnector", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(landmark, connector);

                    Assert.False(landmark.Redact());
                    Assert.Null(typeof(PdfConnector).GetField("mSfDoc", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(connector));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // The closest match after a segment is looked for among the segments after it, not among all of them.
        [Fact]
        public void TheClosestSegmentAfterAnotherIsTheBestOneBelowIt()
        {
            string file = MakeForm("BT /F1 12 Tf 72 720 Td (Invoice 42) Tj ET BT /F1 12 Tf 72 600 Td (Total) Tj ET BT /F1 12 Tf 72 500 Td (Invoice 43) Tj ET");
            try
            {
                using (var connector = Open(file))
                {
                    var total = connector.Pages[0].PdfSegments.Single(s => s.Text == "Total");
                    Assert.True(connector.FindSegments("Invoice 42", total, MatchingStrategy.Closest, out PdfSegment[] found));
                    Assert.Equal("Invoice 43", found.Single().Text);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AMissingOrDamagedFileDoesNotOpenAndItsTextIsRefused()
        {
            string damaged = Path.Combine(Path.GetTempPath(), "damaged-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(damaged, "%PDF-1.4 this is not a PDF");
            try
            {
                using (var missing = Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf")))
                {
                    Assert.False(missing.IsOpen);
                    Assert.Throws<InvalidOperationException>(() => missing.Text);
                }
                using (var broken = Open(damaged))
                {
                    Assert.False(broken.IsOpen);
                }
            }
            finally
            {
                File.Delete(damaged);
            }
        }
    }
}
