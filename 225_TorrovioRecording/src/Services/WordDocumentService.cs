/*
 * Builds a Word (.docx) file with the Open XML SDK, keeping one WordprocessingDocument open across
 * calls until Dispose. Initialize creates the package and an empty main part.
 * GenerateFooterSettings returns a Body whose section properties point at relationship "rId10",
 * and AddWordDocBody wraps that body in the part's Document. GenerateFooterPart adds the footer
 * part under that same id. The text, padding, image and placeholder-table methods then append
 * paragraphs or a table to that body, and SaveWordDocument writes the main part. Every public
 * member apart from Initialize and Dispose first calls ValidateInitialized, which throws if no
 * package exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using A = DocumentFormat.OpenXml.Drawing;
using O = DocumentFormat.OpenXml.Office2010.Word.DrawingShape;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using V = DocumentFormat.OpenXml.Vml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using WP = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Torrovio.Recording.Services
{
    /// <summary>
    /// Service for creating Word documents with text, images, and formatting
    /// </summary>
    [Service(typeof(IWordDocumentService), ServiceType.Transient, SupportedContainers.Studio)]
    public class WordDocumentService : IWordDocumentService, IDisposable
    {
        /// <summary>
        /// The open package; null before Initialize and again after Dispose, which is exactly the
        /// state ValidateInitialized tests before any document work happens.
        /// </summary>
        private WordprocessingDocument mWordDocument;
        private readonly ILogger mLogger;

        /// <summary>
        /// Only stores the logger; no package exists until Initialize is called, so any other
        /// public call made first throws from ValidateInitialized.
        /// </summary>
        public WordDocumentService(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Dispose of the Word document
        /// </summary>
        public void Dispose()
        {
            // Disposing the package closes its file. The null-conditional makes Dispose a no-op
            // when Initialize never ran or Dispose already ran, and clearing the field makes later
            // calls fail in ValidateInitialized rather than touch a closed package.
            mWordDocument?.Dispose();
            mWordDocument = null;
        }

        /// <summary>
        /// Initialize a new Word document at the specified path with a main document part
        /// </summary>
        /// <param name="docPath">The file path where the Word document will be created</param>
        public void Initialize(string docPath)
        {
            // IsNullOrEmpty means an empty path is rejected with the same ArgumentNullException as
            // a null one.
            if (string.IsNullOrEmpty(docPath))
            {
                throw new ArgumentNullException(nameof(docPath));
            }

            mWordDocument = WordprocessingDocument.Create(docPath, WordprocessingDocumentType.Document);
            // Only the part is added; its Document root stays unset until AddWordDocBody assigns
            // one, so the Add* methods, which reach MainDocumentPart.Document.Body, need
            // AddWordDocBody to have run first.
            mWordDocument?.AddMainDocumentPart();
        }

        /// <summary>
        /// Generate Word Document Footer Settings, document stream beginning
        /// </summary>
        [ExcludeFromCodeCoverage]
        public Body GenerateFooterSettings()
        {
            // Only the package is checked; the Body built here is attached to nothing, and the
            // caller is expected to hand it to AddWordDocBody.
            ValidateInitialized();

            var body = new Body();

            // Rsid attributes are revision-session identifiers that Word uses to track editing
            // sessions; they do not change layout or content.
            var sectionProperties = new SectionProperties
            {
                RsidRPr = "00C972E4",
                RsidR = "00A841CF",
                RsidSect = "001969E7"
            };

            // "rId10" must be the same relationship id that GenerateFooterPart gives the footer
            // part; if the ids differ or that part is never added, this reference resolves to no
            // part in the package.
            var footerReference = new FooterReference
            {
                Type = HeaderFooterValues.Default,
                Id = "rId10"
            };

            // Page size is in twips (twentieths of a point, 1440 per inch), so 12240 × 15840 is
            // 8.5 × 11 inches.
            var pageSize = new PageSize
            {
                Width = (UInt32Value)12240U,
                Height = (UInt32Value)15840U
            };

            // Also in twips: top 1728 = 1.2 in, right 288 = 0.2 in, bottom and left 360 = 0.25 in,
            // header and footer distance 720 = 0.5 in. Top and Bottom are signed values in the
            // schema, which is why they take plain ints while the rest need UInt32Value casts.
            var pageMargin = new PageMargin
            {
                Top = 1728,
                Right = (UInt32Value)288U,
                Bottom = 360,
                Left = (UInt32Value)360U,
                Header = (UInt32Value)720U,
                Footer = (UInt32Value)720U,
                Gutter = (UInt32Value)0U
            };

            // Page numbering for this section starts at 0, so the PAGE field in the footer counts
            // the first page as 0 and the second as 1.
            var pageNumberType = new PageNumberType { Start = 0 };

            // Column spacing in twips; no column count is set, so the section keeps its default
            // single column.
            var columns = new Columns { Space = "600" };

            // TitlePage gives the first page its own header and footer slot; only a Default footer
            // is referenced, so the footer built in GenerateFooterPart is the one used on the
            // pages after the first.
            var titlePage = new TitlePage();

            // Document grid line pitch in twips: 360 = 18 pt.
            var docGrid = new DocGrid
            {
                LinePitch = 360
            };

            // Children go in the order the schema fixes for section properties (footer reference,
            // page size, margins, numbering, columns, title page, grid); reordering yields markup
            // that does not validate.
            sectionProperties.Append(footerReference);
            sectionProperties.Append(pageSize);
            sectionProperties.Append(pageMargin);
            sectionProperties.Append(pageNumberType);
            sectionProperties.Append(columns);
            sectionProperties.Append(titlePage);
            sectionProperties.Append(docGrid);

            // The section properties become the body's only child, so everything later appended by
            // the Add* methods lands after this element.
            body.Append(sectionProperties);

            return body;
        }

        /// <summary>
        /// Generate Word Document Footer Part
        /// </summary>
        /// <param name="documentTitle"></param>
        [ExcludeFromCodeCoverage]
        public void GenerateFooterPart(string documentTitle)
        {
            // documentTitle is the visible text of the footer; an empty title is rejected the same
            // way as null.
            if (string.IsNullOrEmpty(documentTitle))
            {
                throw new ArgumentNullException(nameof(documentTitle));
            }

            ValidateInitialized();

            // The explicit id "rId10" ties this part to the FooterReference created in
            // GenerateFooterSettings; the footer only shows up if both are used in the same
            // document.
            FooterPart footerPart =
                mWordDocument.MainDocumentPart.AddNewPart<FooterPart>("rId10");

            // Ignorable names the Office 2010/2013 prefixes that consumers may skip if they do not
            // know them (such as the w14 anchorId on the VML line below). Each listed prefix must
            // also be declared on this element, which the declarations that follow do.
            Footer footer = new Footer
            {
                MCAttributes = new MarkupCompatibilityAttributes
                {
                    Ignorable = "w14 w15 wp14"
                }
            };
            footer.AddNamespaceDeclaration("wpc",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            footer.AddNamespaceDeclaration("mc",
                "http://schemas.openxmlformats.org/markup-compatibility/2006");
            footer.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            footer.AddNamespaceDeclaration("r",
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            footer.AddNamespaceDeclaration("m",
                "http://schemas.openxmlformats.org/officeDocument/2006/math");
            footer.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            footer.AddNamespaceDeclaration("wp14",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            footer.AddNamespaceDeclaration("wp",
                "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            footer.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            footer.AddNamespaceDeclaration("w",
                "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            footer.AddNamespaceDeclaration("w14",
                "http://schemas.microsoft.com/office/word/2010/wordml");
            footer.AddNamespaceDeclaration("w15",
                "http://schemas.microsoft.com/office/word/2012/wordml");
            footer.AddNamespaceDeclaration("wpg",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            footer.AddNamespaceDeclaration("wpi",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            footer.AddNamespaceDeclaration("wne",
                "http://schemas.microsoft.com/office/word/2006/wordml");
            footer.AddNamespaceDeclaration("wps",
                "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            // All footer content sits in one block-level content control registered in the "Page
            // Numbers (Bottom of Page)" building-block gallery; DocPartUnique marks it as unique
            // within the document.
            var sdtBlock = new SdtBlock();
            var sdtProperties = new SdtProperties();

            // Run properties of the control itself: Verdana at FontSize "16", which is in
            // half-points, so 8 pt.
            var runProperties = new RunProperties();
            var runFonts = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize = new FontSize { Val = "16" };
            var fontSizeComplexScript = new FontSizeComplexScript { Val = "16" };

            runProperties.Append(runFonts);
            runProperties.Append(fontSize);
            runProperties.Append(fontSizeComplexScript);

            // Fixed content-control id; it only needs to be unique among the controls in this
            // footer, and this is the only one.
            var sdtId = new SdtId { Val = 762270813 };
            var sdtContentDocPartObject = new SdtContentDocPartObject();
            var docPartGallery = new DocPartGallery { Val = "Page Numbers (Bottom of Page)" };
            var docPartUnique = new DocPartUnique();

            sdtContentDocPartObject.Append(docPartGallery);
            sdtContentDocPartObject.Append(docPartUnique);

            sdtProperties.Append(runProperties);
            sdtProperties.Append(sdtId);
            sdtProperties.Append(sdtContentDocPartObject);

            // End-character properties format the control's closing mark; NoProof turns off
            // proofing for it.
            var sdtEndCharProperties = new SdtEndCharProperties();
            var endCharRunProperties = new RunProperties();
            var noProof = new NoProof();

            endCharRunProperties.Append(noProof);
            sdtEndCharProperties.Append(endCharRunProperties);

            var sdtContentBlock = new SdtContentBlock();
            // The first paragraph of the control holds nothing but the horizontal rule drawn above
            // the footer text.
            var paragraph = new Paragraph
            {
                RsidParagraphMarkRevision = "001969E7",
                RsidParagraphAddition = "00336D06",
                RsidRunAdditionDefault = "001969E7"
            };

            var paragraphProperties = new ParagraphProperties();
            var paragraphStyleId = new ParagraphStyleId { Val = "Footer" };
            var paragraphMarkRunProperties = new ParagraphMarkRunProperties();
            var runFonts2 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            // Val is the RGB fallback; ThemeColor Accent1 takes precedence whenever the document
            // theme defines that colour.
            var color = new Color { Val = "5B9BD5", ThemeColor = ThemeColorValues.Accent1 };
            var fontSize2 = new FontSize { Val = "16" };
            var fontSizeComplexScript2 = new FontSizeComplexScript { Val = "16" };

            paragraphMarkRunProperties.Append(runFonts2);
            paragraphMarkRunProperties.Append(color);
            paragraphMarkRunProperties.Append(fontSize2);
            paragraphMarkRunProperties.Append(fontSizeComplexScript2);

            paragraphProperties.Append(paragraphStyleId);
            paragraphProperties.Append(paragraphMarkRunProperties);

            // This run's only content is an AlternateContent that describes the same rule twice: a
            // DrawingML shape for consumers that understand "wps", and a VML line for those that
            // do not.
            var run = new Run { RsidRunProperties = "001969E7" };
            var runProperties2 = new RunProperties();
            var runFonts3 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var noProof2 = new NoProof();
            var color2 = new Color { Val = "5B9BD5", ThemeColor = ThemeColorValues.Accent1 };
            var fontSize3 = new FontSize { Val = "16" };
            var fontSizeComplexScript3 = new FontSizeComplexScript { Val = "16" };

            runProperties2.Append(runFonts3);
            runProperties2.Append(noProof2);
            runProperties2.Append(color2);
            runProperties2.Append(fontSize3);
            runProperties2.Append(fontSizeComplexScript3);

            var alternateContent = new AlternateContent();
            // Requires "wps" matches the GraphicData Uri below; consumers without that namespace
            // take the Fallback branch instead.
            var alternateContentChoice = new AlternateContentChoice { Requires = "wps" };
            var drawing = new W.Drawing();
            // Floating anchor. Distances are in EMU (914400 per inch), so 114300 = 0.125 in on
            // each side. RelativeHeight sets the z-order and is the same number as the z-index in
            // the VML style below, keeping both forms stacked alike.
            var anchor = new WP.Anchor
            {
                DistanceFromTop = (UInt32Value)0U,
                DistanceFromBottom = (UInt32Value)0U,
                DistanceFromLeft = (UInt32Value)114300U,
                DistanceFromRight = (UInt32Value)114300U,
                SimplePos = false,
                RelativeHeight = 251659264U,
                BehindDoc = false,
                Locked = false,
                LayoutInCell = true,
                AllowOverlap = true,
                EditId = "41872A55",
                AnchorId = "5E9627F1"
            };
            var simplePosition = new WP.SimplePosition { X = 0L, Y = 0L };
            var horizontalPosition = new WP.HorizontalPosition
            {
                RelativeFrom = WP.HorizontalRelativePositionValues.Column
            };
            // Offsets are EMU strings; at 12700 EMU per point, 7620 = 0.6 pt across from the
            // column and 97155 = 7.65 pt down from the paragraph, the same start point as the VML
            // From value ".6pt,7.65pt".
            var positionOffset = new WP.PositionOffset { Text = "7620" };

            horizontalPosition.Append(positionOffset);

            var verticalPosition = new WP.VerticalPosition
            {
                RelativeFrom = WP.VerticalRelativePositionValues.Paragraph
            };
            var positionOffset2 = new WP.PositionOffset { Text = "97155" };

            verticalPosition.Append(positionOffset2);

            // 6896100 × 7620 EMU is 543 pt × 0.6 pt, the same length as the VML line from .6pt to
            // 543.6pt. EffectExtent reserves room beyond that box for the stroke: right 19050 =
            // 1.5 pt, bottom 30480 = 2.4 pt.
            var wpExtent = new WP.Extent { Cx = 6896100L, Cy = 7620L };
            var wpEffectExtent = new WP.EffectExtent
            {
                LeftEdge = 0L,
                TopEdge = 0L,
                RightEdge = 19050L,
                BottomEdge = 30480L
            };
            var wrapNone = new WP.WrapNone();
            // The shape name is reused as the VML line's Id, so both representations carry the
            // same identity.
            var docProperties = new WP.DocProperties
            {
                Id = (UInt32Value)1U,
                Name = "Straight Connector 1"
            };
            var nonVisualGraphicFrameDrawingProperties = new WP.NonVisualGraphicFrameDrawingProperties();
            var graphic = new A.Graphic();
            graphic.AddNamespaceDeclaration("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            // This Uri selects the wordprocessingShape namespace, which is why the enclosing
            // Choice requires "wps".
            var graphicData = new A.GraphicData
            {
                Uri = "http://schemas.microsoft.com/office/word/2010/wordprocessingShape"
            };
            var wordprocessingShape = new O.WordprocessingShape();
            var nonVisualConnectorProperties = new O.NonVisualConnectorProperties();
            var shapeProperties = new O.ShapeProperties();
            var transform2D = new A.Transform2D();
            var offset = new A.Offset { X = 0L, Y = 0L };
            var extents = new A.Extents { Cx = 6896100L, Cy = 7620L };
            // A Line preset draws a segment along the diagonal of the extents; with a height of
            // only 7620 EMU it renders as an almost flat rule.
            var presetGeometry = new A.PresetGeometry
            {
                Preset = A.ShapeTypeValues.Line
            };
            var adjustValueList = new A.AdjustValueList();

            presetGeometry.Append(adjustValueList);

            transform2D.Append(offset);
            transform2D.Append(extents);

            shapeProperties.Append(transform2D);
            shapeProperties.Append(presetGeometry);

            var shapeStyle = new O.ShapeStyle();
            // Style taken from the theme: line style 3 and effect style 2 in Accent1, fill index 0
            // (no fill), and the minor font in Text1.
            var lineReference = new A.LineReference { Index = 3U };
            var schemeColor = new A.SchemeColor
            {
                Val = A.SchemeColorValues.Accent1
            };

            lineReference.Append(schemeColor);

            var fillReference = new A.FillReference { Index = 0U };
            var schemeColor2 = new A.SchemeColor
            {
                Val = A.SchemeColorValues.Accent1
            };

            fillReference.Append(schemeColor2);

            var effectReference = new A.EffectReference { Index = 2U };
            var schemeColor3 = new A.SchemeColor
            {
                Val = A.SchemeColorValues.Accent1
            };

            effectReference.Append(schemeColor3);

            var fontReference = new A.FontReference
            {
                Index = A.FontCollectionIndexValues.Minor
            };
            var schemeColor4 = new A.SchemeColor
            {
                Val = A.SchemeColorValues.Text1
            };

            fontReference.Append(schemeColor4);

            shapeStyle.Append(lineReference);
            shapeStyle.Append(fillReference);
            shapeStyle.Append(effectReference);
            shapeStyle.Append(fontReference);

            // An empty body-properties element is still required as the last child of the shape.
            var textBodyProperties = new O.TextBodyProperties();

            wordprocessingShape.Append(nonVisualConnectorProperties);
            wordprocessingShape.Append(shapeProperties);
            wordprocessingShape.Append(shapeStyle);
            wordprocessingShape.Append(textBodyProperties);

            graphicData.Append(wordprocessingShape);
            graphic.Append(graphicData);

            // Anchor children must follow the schema order: simple position, horizontal and
            // vertical position, extent, effect extent, wrapping, doc properties, frame
            // properties, graphic.
            anchor.Append(simplePosition);
            anchor.Append(horizontalPosition);
            anchor.Append(verticalPosition);
            anchor.Append(wpExtent);
            anchor.Append(wpEffectExtent);
            anchor.Append(wrapNone);
            anchor.Append(docProperties);
            anchor.Append(nonVisualGraphicFrameDrawingProperties);
            anchor.Append(graphic);

            drawing.Append(anchor);

            alternateContentChoice.Append(drawing);

            var alternateContentFallback = new AlternateContentFallback();
            var picture = new W.Picture();
            // VML fallback: From and To are in points within the text, and StrokeWeight 1.5pt
            // matches the 19050 EMU right effect extent of the DrawingML version.
            var line = new V.Line
            {
                Id = "Straight Connector 1",
                Style = "position:absolute;z-index:251659264;visibility:visible;mso-wrap-style:square;mso-wrap-distance-left:9pt;mso-wrap-distance-top:0;mso-wrap-distance-right:9pt;mso-wrap-distance-bottom:0;mso-position-horizontal:absolute;mso-position-horizontal-relative:text;mso-position-vertical:absolute;mso-position-vertical-relative:text",
                OptionalString = "_x0000_s1026",
                StrokeColor = "#5b9bd5 [3204]",
                StrokeWeight = "1.5pt",
                From = ".6pt,7.65pt",
                To = "543.6pt,8.25pt"
            };
            // Set as a raw attribute; its w14 prefix is one of the footer's Ignorable prefixes, so
            // consumers that do not know it drop the attribute instead of rejecting the line.
            line.SetAttribute(new OpenXmlAttribute("w14", "anchorId", "http://schemas.microsoft.com/office/word/2010/wordml", "3FD1B8B0"));
            // A fixed gfxdata payload is written through unchanged; nothing in this class builds
            // or reads it.
            line.SetAttribute(new OpenXmlAttribute("o", "gfxdata", "urn:schemas-microsoft-com:office:office", "UEsDBBQABgAIAAAAIQC2gziS/gAAAOEBAAATAAAAW0NvbnRlbnRfVHlwZXNdLnhtbJSRQU7DMBBF\n90jcwfIWJU67QAgl6YK0S0CoHGBkTxKLZGx5TGhvj5O2G0SRWNoz/78nu9wcxkFMGNg6quQqL6RA\n0s5Y6ir5vt9lD1JwBDIwOMJKHpHlpr69KfdHjyxSmriSfYz+USnWPY7AufNIadK6MEJMx9ApD/oD\nOlTrorhX2lFEilmcO2RdNtjC5xDF9pCuTyYBB5bi6bQ4syoJ3g9WQ0ymaiLzg5KdCXlKLjvcW893\nSUOqXwnz5DrgnHtJTxOsQfEKIT7DmDSUCaxw7Rqn8787ZsmRM9e2VmPeBN4uqYvTtW7jvijg9N/y\nJsXecLq0q+WD6m8AAAD//wMAUEsDBBQABgAIAAAAIQA4/SH/1gAAAJQBAAALAAAAX3JlbHMvLnJl\nbHOkkMFqwzAMhu+DvYPRfXGawxijTi+j0GvpHsDYimMaW0Yy2fr2M4PBMnrbUb/Q94l/f/hMi1qR\nJVI2sOt6UJgd+ZiDgffL8ekFlFSbvV0oo4EbChzGx4f9GRdb25HMsYhqlCwG5lrLq9biZkxWOiqY\n22YiTra2kYMu1l1tQD30/bPm3wwYN0x18gb45AdQl1tp5j/sFB2T0FQ7R0nTNEV3j6o9feQzro1i\nOWA14Fm+Q8a1a8+Bvu/d/dMb2JY5uiPbhG/ktn4cqGU/er3pcvwCAAD//wMAUEsDBBQABgAIAAAA\nIQA5W7l3vQEAAMYDAAAOAAAAZHJzL2Uyb0RvYy54bWysU8GO0zAQvSPxD5bvNGmRyhI13UNXcEFQ\nsfABXmfcWLI91tg07d8zdtssAqSVEBfHY897M+95srk/eSeOQMli6OVy0UoBQeNgw6GX3799eHMn\nRcoqDMphgF6eIcn77etXmyl2sMIR3QAkmCSkboq9HHOOXdMkPYJXaYERAl8aJK8yh3RoBlITs3vX\nrNp23UxIQyTUkBKfPlwu5bbyGwM6fzEmQRaul9xbrivV9amszXajugOpOFp9bUP9Qxde2cBFZ6oH\nlZX4QfYPKm81YUKTFxp9g8ZYDVUDq1m2v6l5HFWEqoXNSXG2Kf0/Wv35uCdhB347KYLy/ESPmZQ9\njFnsMAQ2EEksi09TTB2n78KerlGKeyqiT4Z8+bIccarenmdv4ZSF5sP13fv1suUn0Hz3br2q1jfP\n2EgpfwT0omx66WwoylWnjp9S5nqcekvhoPRyqV53+eygJLvwFQyr4XpvK7rOEewciaPiCVBaQ8hV\nDfPV7AIz1rkZ2L4MvOYXKNQZm8Grl8EzolbGkGewtwHpbwT5dGvZXPJvDlx0FwuecDjXd6nW8LBU\nx66DXabx17jCn3+/7U8AAAD//wMAUEsDBBQABgAIAAAAIQBjHLHC2gAAAAgBAAAPAAAAZHJzL2Rv\nd25yZXYueG1sTE/BTsMwDL0j8Q+RkbixlKGNqTSdoAhxQULrEGevMW1F4lRN1pW/xzvByX5+T+89\nF9vZOzXRGPvABm4XGSjiJtieWwMf+5ebDaiYkC26wGTghyJsy8uLAnMbTryjqU6tEhOOORroUhpy\nrWPTkce4CAOxcF9h9JgEjq22I57E3Du9zLK19tizJHQ4UNVR810fvQH9pp9ew7sLn1XfeRf29YTP\nlTHXV/PjA6hEc/oTw7m+VIdSOh3CkW1UTvBShDJWd6DOdLa5l8tBtvUKdFno/w+UvwAAAP//AwBQ\nSwECLQAUAAYACAAAACEAtoM4kv4AAADhAQAAEwAAAAAAAAAAAAAAAAAAAAAAW0NvbnRlbnRfVHlw\nZXNdLnhtbFBLAQItABQABgAIAAAAIQA4/SH/1gAAAJQBAAALAAAAAAAAAAAAAAAAAC8BAABfcmVs\ncy8ucmVsc1BLAQItABQABgAIAAAAIQA5W7l3vQEAAMYDAAAOAAAAAAAAAAAAAAAAAC4CAABkcnMv\nZTJvRG9jLnhtbFBLAQItABQABgAIAAAAIQBjHLHC2gAAAAgBAAAPAAAAAAAAAAAAAAAAABcEAABk\ncnMvZG93bnJldi54bWxQSwUGAAAAAAQABADzAAAAHgUAAAAA\n"));
            var stroke = new V.Stroke { JoinStyle = V.StrokeJoinStyleValues.Miter };

            line.Append(stroke);

            picture.Append(line);

            alternateContentFallback.Append(picture);

            // The Choice must come before the Fallback inside AlternateContent; consumers evaluate
            // them in that order.
            alternateContent.Append(alternateContentChoice);
            alternateContent.Append(alternateContentFallback);

            run.Append(runProperties2);
            run.Append(alternateContent);

            paragraph.Append(paragraphProperties);
            paragraph.Append(run);

            // The second paragraph carries the visible text: the title, tab runs, then a PAGE
            // field.
            var paragraph2 = new Paragraph
            {
                RsidParagraphMarkRevision = "001969E7",
                RsidParagraphAddition = "00336D06",
                RsidRunAdditionDefault = "00336D06"
            };

            var paragraphProperties2 = new ParagraphProperties();
            var paragraphStyleId2 = new ParagraphStyleId { Val = "Footer" };
            var paragraphMarkRunProperties2 = new ParagraphMarkRunProperties();
            var runFonts4 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize4 = new FontSize { Val = "16" };
            var fontSizeComplexScript4 = new FontSizeComplexScript { Val = "16" };

            paragraphMarkRunProperties2.Append(runFonts4);
            paragraphMarkRunProperties2.Append(fontSize4);
            paragraphMarkRunProperties2.Append(fontSizeComplexScript4);

            paragraphProperties2.Append(paragraphStyleId2);
            paragraphProperties2.Append(paragraphMarkRunProperties2);

            var run2 = new Run { RsidRunProperties = "001969E7" };
            var runProperties3 = new RunProperties();
            var runFonts5 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize5 = new FontSize { Val = "16" };
            var fontSizeComplexScript5 = new FontSizeComplexScript { Val = "16" };

            runProperties3.Append(runFonts5);
            runProperties3.Append(fontSize5);
            runProperties3.Append(fontSizeComplexScript5);

            var text = new Text { Text = documentTitle };

            run2.Append(runProperties3);
            run2.Append(text);

            // Ten tabs here plus the single tabs in run3 and run4 give twelve tabs after the
            // title, pushing the page number to later tab stops on the same line.
            for (int i = 0; i < 10; i++)
            {
                run2.Append(new TabChar());
            }

            var run3 = new Run { RsidRunProperties = "001969E7" };
            var runProperties4 = new RunProperties();
            var runFonts6 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize6 = new FontSize { Val = "16" };
            var fontSizeComplexScript6 = new FontSizeComplexScript { Val = "16" };

            runProperties4.Append(runFonts6);
            runProperties4.Append(fontSize6);
            runProperties4.Append(fontSizeComplexScript6);

            var tabChar = new TabChar();

            run3.Append(runProperties4);
            run3.Append(tabChar);

            var run4 = new Run { RsidRunProperties = "001969E7" };
            var runProperties5 = new RunProperties();
            var runFonts7 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize7 = new FontSize { Val = "16" };
            var fontSizeComplexScript7 = new FontSizeComplexScript { Val = "16" };

            runProperties5.Append(runFonts7);
            runProperties5.Append(fontSize7);
            runProperties5.Append(fontSizeComplexScript7);

            var tabChar2 = new TabChar();

            run4.Append(runProperties5);
            run4.Append(tabChar2);

            var run5 = new Run { RsidRunProperties = "001969E7" };
            var runProperties6 = new RunProperties();
            var runFonts8 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize8 = new FontSize { Val = "16" };
            var fontSizeComplexScript8 = new FontSizeComplexScript { Val = "16" };

            runProperties6.Append(runFonts8);
            runProperties6.Append(fontSize8);
            runProperties6.Append(fontSizeComplexScript8);

            // A complex field spans run5 to run9 and needs Begin, field code, Separate, cached
            // result and End in exactly that order; dropping Separate or End leaves the field
            // unterminated.
            var fieldChar = new FieldChar { FieldCharType = FieldCharValues.Begin };

            run5.Append(runProperties6);
            run5.Append(fieldChar);

            var run6 = new Run { RsidRunProperties = "001969E7" };
            var runProperties7 = new RunProperties();
            var runFonts9 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize9 = new FontSize { Val = "16" };
            var fontSizeComplexScript9 = new FontSizeComplexScript { Val = "16" };

            runProperties7.Append(runFonts9);
            runProperties7.Append(fontSize9);
            runProperties7.Append(fontSizeComplexScript9);

            // Space Preserve keeps the padding spaces around the code. PAGE inserts the current
            // page number, and the MERGEFORMAT switch keeps the existing formatting when the field
            // updates.
            var fieldCode = new FieldCode
            {
                Space = SpaceProcessingModeValues.Preserve,
                Text = " PAGE   \\* MERGEFORMAT "
            };

            run6.Append(runProperties7);
            run6.Append(fieldCode);

            var run7 = new Run { RsidRunProperties = "001969E7" };
            var runProperties8 = new RunProperties();
            var runFonts10 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var fontSize10 = new FontSize { Val = "16" };
            var fontSizeComplexScript10 = new FontSizeComplexScript { Val = "16" };

            runProperties8.Append(runFonts10);
            runProperties8.Append(fontSize10);
            runProperties8.Append(fontSizeComplexScript10);

            var fieldChar2 = new FieldChar { FieldCharType = FieldCharValues.Separate };

            run7.Append(runProperties8);
            run7.Append(fieldChar2);

            var run8 = new Run { RsidRunAddition = "00FE2BE9" };
            var runProperties9 = new RunProperties();
            var runFonts11 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var noProof3 = new NoProof();
            var fontSize11 = new FontSize { Val = "16" };
            var fontSizeComplexScript11 = new FontSizeComplexScript { Val = "16" };

            runProperties9.Append(runFonts11);
            runProperties9.Append(noProof3);
            runProperties9.Append(fontSize11);
            runProperties9.Append(fontSizeComplexScript11);

            // "1" is only the cached result shown until the consumer recalculates the field.
            var text2 = new Text { Text = "1" };

            run8.Append(runProperties9);
            run8.Append(text2);

            var run9 = new Run { RsidRunProperties = "001969E7" };
            var runProperties10 = new RunProperties();
            var runFonts12 = new RunFonts { Ascii = "Verdana", HighAnsi = "Verdana" };
            var noProof4 = new NoProof();
            var fontSize12 = new FontSize { Val = "16" };
            var fontSizeComplexScript12 = new FontSizeComplexScript { Val = "16" };

            runProperties10.Append(runFonts12);
            runProperties10.Append(noProof4);
            runProperties10.Append(fontSize12);
            runProperties10.Append(fontSizeComplexScript12);

            var fieldChar3 = new FieldChar { FieldCharType = FieldCharValues.End };

            run9.Append(runProperties10);
            run9.Append(fieldChar3);

            paragraph2.Append(paragraphProperties2);
            paragraph2.Append(run2);
            paragraph2.Append(run3);
            paragraph2.Append(run4);
            paragraph2.Append(run5);
            paragraph2.Append(run6);
            paragraph2.Append(run7);
            paragraph2.Append(run8);
            paragraph2.Append(run9);

            sdtContentBlock.Append(paragraph);
            sdtContentBlock.Append(paragraph2);

            sdtBlock.Append(sdtProperties);
            sdtBlock.Append(sdtEndCharProperties);
            sdtBlock.Append(sdtContentBlock);

            // The whole content control is the footer's single child.
            footer.Append(sdtBlock);

            // Assigning the root element gives the part its content; before this the footer part
            // added above is empty.
            footerPart.Footer = footer;
        }

        /// <summary>
        /// Add padding to the Word document
        /// </summary>
        /// <param name="numLines"></param>
        /// <param name="justification"></param>
        /// <param name="fontSize"></param>
        /// <param name="font"></param>
        [ExcludeFromCodeCoverage]
        public void AddWordDocPadding(int numLines, JustificationValues justification, int fontSize = 10, string font = "Arial")
        {
            // Requires both an open package and a Document set by AddWordDocBody, because the
            // paragraph is appended through MainDocumentPart.Document.Body.
            ValidateInitialized();

            // Font Size needs to be 2x
            fontSize *= 2;

            // First make a run properties object
            RunProperties runProps = new RunProperties();

            // Set the font
            RunFonts runFont = new RunFonts
            {
                Ascii = font,
                HighAnsi = font,
                ComplexScript = font
            };

            // Make it bold
            Bold bold = new Bold();
            // FontSize values are half-points, so the default size 10 is written as "20".
            FontSize rFont = new FontSize { Val = fontSize.ToString() };
            FontSizeComplexScript rFonts = new FontSizeComplexScript { Val = fontSize.ToString() };

            // Apply it
            runProps.Append(runFont);
            runProps.Append(bold);
            runProps.Append(rFont);
            runProps.Append(rFonts);

            // Create a run and apply those properties
            Run run = new Run();

            // Apply it to the run
            run.Append(runProps);

            // Add the appropriate number of carriage returns to pad the document
            for (int i = 0; i < numLines; i++)
            {
                // Each CarriageReturn is a line break inside the one run, so numLines 3 gives a
                // single paragraph three lines taller; zero or a negative count leaves an empty
                // bold run.
                run.Append(new CarriageReturn());
            }

            var para = new Paragraph();
            // Paragraph properties must be the paragraph's first child, ahead of any run, as the
            // schema requires.
            para.Append(GenerateParagraphProperties(justification, fontSize, font));
            para.Append(run);
            // AppendChild puts the paragraph after every existing child of the body, so calls show
            // up in the order they are made.
            this.mWordDocument.MainDocumentPart.Document.Body.AppendChild(para);
        }

        /// <summary>
        /// Add an image to the Word document
        /// </summary>
        /// <param name="image"></param>
        /// <param name="justification"></param>
        [ExcludeFromCodeCoverage]
        public void AddWordDocImage(System.Drawing.Image image, JustificationValues justification)
        {
            // Null image is rejected before the package is checked.
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            ValidateInitialized();

            MainDocumentPart mainPart = this.mWordDocument.MainDocumentPart;

            // Define the reference of the image.
            ImagePart imagePart = mainPart.AddImagePart(ImagePartType.Png);

            // Limits are in pixels. ratio starts at 1, so an image within both limits keeps its
            // size; this code only ever scales down, never up.
            int maxWidth = 765;  // Maximum width in pixels at 96dpi.
            int maxHeight = 835; // Maximum height in pixels at 96dpi.
            double ratio = 1.0;

            // Get the dimensions in pixels, assuming 96dpi.
            double width = image.Width;
            double height = image.Height;

            if (width > maxWidth)
            {
                ratio = maxWidth / width;
            }

            // The height check only lowers the ratio when the height needs a smaller factor than
            // the width already set. 1530×1000: width gives 0.5, and 0.5 is below 835/1000, so it
            // stays and the result is 765×500. 600×1670: the ratio stays 1 after the width check,
            // then drops to 0.5, giving 300×835.
            if (height > maxHeight && ratio > (maxHeight / height))
            {
                ratio = maxHeight / height;
            }

            // Scale it down if too big
            width *= ratio;
            // Scaled sizes stay as doubles and are only truncated when converted to EMU.
            height *= ratio;

            using (MemoryStream stream = new MemoryStream())
            {
                // The image is always re-encoded as PNG, whatever its source format, to match the
                // part type added above. Position is reset because Save leaves the stream at its
                // end, and FeedData reads from the current position.
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                imagePart.FeedData(stream);
            }

            // Create the extent
            DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent =
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent()
                {
                    // Width and Height need to be in English Metric Units
                    Cx = (int)(width * 9525),
                    Cy = (int)(height * 9525)
                };

            // No extra room around the picture, since there is no border or shadow to account for.
            WP.EffectExtent effectExtent =
                new WP.EffectExtent()
                {
                    LeftEdge = 0,
                    TopEdge = 0,
                    RightEdge = 0,
                    BottomEdge = 0
                };

            // Non-visual Drawing Props
            WP.DocProperties nonVisualDrawingProperties =
                new WP.DocProperties()
                {
                    Id = (UInt32Value)1U,
                    // Appears in the Alt Text of the pic (when hovering with mouse).
                    Name = image.ToString()
                };

            // Non-visual Graphic Frame Drawing props
            WP.NonVisualGraphicFrameDrawingProperties nonVisualGraphicFrameDrawingProperties =
                new WP.NonVisualGraphicFrameDrawingProperties(
                    new A.GraphicFrameLocks() { NoChangeAspect = true }
                );
            // Non-visual Picture Drawing Props
            PIC.NonVisualDrawingProperties nonVisualPictureDrawingProperties =
                new PIC.NonVisualDrawingProperties()
                {
                    Id = (UInt32Value)0U,
                    // Appears in the Alt Text of the pic (when hovering with mouse).
                    Name = image.ToString()
                };

            // The empty non-visual picture properties are still required after the drawing
            // properties in the picture's property group.
            PIC.NonVisualPictureDrawingProperties nonVisualPictureDrawingProperties2 = new PIC.NonVisualPictureDrawingProperties();

            PIC.NonVisualPictureProperties nonVisualPictureProperties =
                new PIC.NonVisualPictureProperties(
                    nonVisualPictureDrawingProperties,
                    nonVisualPictureDrawingProperties2);

            // Blip fill properties
            A.BlipExtensionList blipExtensionList1 =
                new A.BlipExtensionList(
                    new A.BlipExtension() { Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}" }
                );

            // Embed holds the relationship id of the image part, which is how the picture finds
            // the PNG bytes fed in above; Print compression state keeps print-quality data.
            A.Blip blip1 =
                new A.Blip(blipExtensionList1)
                {
                    Embed = mainPart.GetIdOfPart(imagePart),
                    CompressionState =
                    A.BlipCompressionValues.Print
                };

            // Create the picture off of the image part
            A.FillRectangle fillRectangle =
                new A.FillRectangle();

            A.Stretch stretch =
                new A.Stretch(fillRectangle);

            PIC.BlipFill blipFill =
                new PIC.BlipFill(blip1, stretch);

            // Create the shape and stretch it.
            A.Offset offset =
                new A.Offset()
                {
                    X = 0L,
                    Y = 0L
                };

            // 9525 EMU per pixel is 914400 EMU per inch divided by 96 dpi; 765 px becomes 7286625
            // EMU. These extents equal the inline extent, so the picture fills its frame exactly.
            A.Extents extents = new A.Extents() { Cx = (int)(width * 9525), Cy = (int)(height * 9525) };

            A.Transform2D transform2D = new A.Transform2D(offset, extents);

            A.AdjustValueList adjustValueList = new A.AdjustValueList();

            A.PresetGeometry presetGeometry =
                new A.PresetGeometry(adjustValueList)
                {
                    // Can change to round shapes, etc.
                    Preset = A.ShapeTypeValues.Rectangle
                };

            PIC.ShapeProperties shapeProperties =
                new PIC.ShapeProperties(transform2D, presetGeometry);

            // The picture's children go in schema order: non-visual properties, fill, then shape
            // properties.
            PIC.Picture picture =
                new PIC.Picture(nonVisualPictureProperties, blipFill, shapeProperties);

            // Set the URI appropriately
            A.GraphicData graphicData1 =
                new A.GraphicData(picture)
                {
                    Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture"
                };

            A.Graphic graphic1 =
                new A.Graphic(graphicData1);

            // Inline placement makes the picture flow with the text as one character of its run,
            // unlike the anchored rule in the footer; the constructor arguments follow the schema
            // order for inline drawings.
            DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline inline1 =
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                    extent,
                    effectExtent,
                    nonVisualDrawingProperties,
                    nonVisualGraphicFrameDrawingProperties,
                    graphic1)
                {
                    DistanceFromTop = (UInt32Value)0U,
                    DistanceFromBottom = (UInt32Value)0U,
                    DistanceFromLeft = (UInt32Value)0U,
                    DistanceFromRight = (UInt32Value)0U
                };

            // The drawing must sit inside a run to be placed in a paragraph.
            W.Drawing drawing1 = new W.Drawing(inline1);

            Run run2 = new Run();

            run2.Append(drawing1);

            // Now make a paragraph for the image
            Paragraph para = new Paragraph();

            // Space between lines, 240 == single
            SpacingBetweenLines spacing1 = new SpacingBetweenLines() { Line = "240", LineRule = LineSpacingRuleValues.Auto, Before = "0", After = "0" };

            // Justification and Line Spacing
            ParagraphProperties paragraphProperties1 = this.GenerateParagraphProperties(justification);

            // Apply line spacing
            paragraphProperties1.Append(spacing1);

            // Need to apply both to their properties
            para.Append(paragraphProperties1);
            // The paragraph is appended after all existing body children, like the other Add*
            // methods, and needs a Document set by AddWordDocBody.
            para.Append(run2);

            this.mWordDocument.MainDocumentPart.Document.Body.AppendChild(para);
        }

        /// <summary>
        /// Add text to the Word document
        /// </summary>
        /// <param name="textToAdd"></param>
        /// <param name="justification"></param>
        /// <param name="fontSize"></param>
        /// <param name="font"></param>
        /// <param name="drawBlue"></param>
        [ExcludeFromCodeCoverage]
        public void AddWordDocText(string textToAdd, JustificationValues justification, int fontSize, string font, bool drawBlue)
        {
            // An empty string is rejected with ArgumentNullException, the same as null.
            if (string.IsNullOrEmpty(textToAdd))
            {
                throw new ArgumentNullException(nameof(textToAdd));
            }

            ValidateInitialized();

            // First the text needs to be in a text node under an actual text part
            Text rptText = new Text(textToAdd);

            // Font Size needs to be 2x
            fontSize *= 2;

            // First make a run properties object
            RunProperties runProps = new RunProperties();

            // Set the font
            RunFonts runFont = new RunFonts
            {
                Ascii = font,
                HighAnsi = font,
                ComplexScript = font
            };

            // Make it bold
            Bold bold = new Bold();
            // Half-point sizes again: fontSize was doubled just above, so 12 is written as "24".
            FontSize rFont = new FontSize { Val = fontSize.ToString() };
            FontSizeComplexScript rFonts = new FontSizeComplexScript { Val = fontSize.ToString() };

            // Apply it
            runProps.Append(runFont);
            runProps.Append(bold);

            // Make it more blue
            if (drawBlue)
            {
                // Colour is inserted between Bold and the font sizes because the schema orders run
                // properties as fonts, bold, colour, then sizes. Val is the RGB fallback for theme
                // Accent1, and ThemeShade darkens it.
                Color color = new Color { Val = "2E74B5", ThemeColor = ThemeColorValues.Accent1, ThemeShade = "BF" };
                runProps.Append(color);
            }
            runProps.Append(rFont);
            runProps.Append(rFonts);

            // Create a run and apply those properties
            Run run = new Run();

            // Apply it to the run
            run.Append(runProps);

            // Apply the actual text to the run
            run.Append(rptText);

            var para = new Paragraph();

            // Justification and Line Spacing
            para.Append(GenerateParagraphProperties(justification, fontSize, font));
            // Properties first, then the run, in the order the schema needs.
            para.Append(run);
            // Added after any existing body content, so text appears in call order.
            this.mWordDocument.MainDocumentPart.Document.Body.AppendChild(para);
        }

        /// <summary>
        /// Add a no screenshot document part to the Word document
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void AddNoScreenshotPart()
        {
            // The placeholder is a one-cell bordered table appended to the body; like the other
            // Add* methods it needs a Document set by AddWordDocBody.
            ValidateInitialized();

            var table = new Table();

            var tableProperties = new TableProperties();
            var tableStyle = new TableStyle { Val = "TableGrid" };
            // Width 0 with Auto type lets the table take its width from the grid column.
            var tableWidth = new TableWidth { Width = "0", Type = TableWidthUnitValues.Auto };

            var tableBorders = new TableBorders();
            // Border Size is in eighths of a point, so 12 = 1.5 pt on every outer and inner edge.
            var topBorder = new TopBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };
            var leftBorder = new LeftBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };
            var bottomBorder = new BottomBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };
            var rightBorder = new RightBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };
            var insideHorizontalBorder = new InsideHorizontalBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };
            var insideVerticalBorder = new InsideVerticalBorder { Val = BorderValues.Single, Color = "auto", Size = (UInt32Value)12U, Space = (UInt32Value)0U };

            tableBorders.Append(topBorder);
            tableBorders.Append(leftBorder);
            tableBorders.Append(bottomBorder);
            tableBorders.Append(rightBorder);
            tableBorders.Append(insideHorizontalBorder);
            tableBorders.Append(insideVerticalBorder);

            var tableLook = new TableLook { Val = "04A0" };

            tableProperties.Append(tableStyle);
            tableProperties.Append(tableWidth);
            tableProperties.Append(tableBorders);
            tableProperties.Append(tableLook);

            var tableGrid = new TableGrid();
            // One grid column of 3881 twips (about 2.7 in); the cell width below uses the same
            // value in Dxa, which means twips.
            var gridColumn = new GridColumn { Width = "3881" };

            tableGrid.Append(gridColumn);

            var tableRow = new TableRow
            {
                RsidTableRowAddition = "00764087",
                RsidTableRowProperties = "00764087"
            };

            var tableRowProperties = new TableRowProperties();
            // Row height in twips: 1900 ≈ 1.32 in.
            var tableRowHeight = new TableRowHeight { Val = (UInt32Value)1900U };

            tableRowProperties.Append(tableRowHeight);

            var tableCell = new TableCell();
            var tableCellProperties = new TableCellProperties();
            var tableCellWidth = new TableCellWidth { Width = "3881", Type = TableWidthUnitValues.Dxa };

            tableCellProperties.Append(tableCellWidth);

            var paragraph = new Paragraph
            {
                RsidParagraphAddition = "00764087",
                RsidParagraphProperties = "00764087",
                RsidRunAdditionDefault = "00764087"
            };

            // Three empty paragraphs come before the text paragraph and push the message down
            // inside the cell.
            var paragraph2 = new Paragraph
            {
                RsidParagraphAddition = "00764087",
                RsidParagraphProperties = "00764087",
                RsidRunAdditionDefault = "00764087"
            };

            var paragraph3 = new Paragraph
            {
                RsidParagraphAddition = "00764087",
                RsidParagraphProperties = "00764087",
                RsidRunAdditionDefault = "00764087"
            };

            var paragraph4 = new Paragraph
            {
                RsidParagraphAddition = "00764087",
                RsidParagraphProperties = "00764087",
                RsidRunAdditionDefault = "00764087"
            };

            var paragraphProperties = new ParagraphProperties();
            // A local named justification; this method takes no parameters, so nothing is
            // shadowed.
            var justification = new Justification { Val = JustificationValues.Center };

            paragraphProperties.Append(justification);

            // ProofError marks bracket the text as a spelling-error range for the proofing tools;
            // they do not alter the text.
            var proofError = new ProofError { Type = ProofingErrorValues.SpellStart };
            var run = new Run();
            var text = new Text
            {
                Text = "[No screenshot available]"
            };
            var proofError2 = new ProofError { Type = ProofingErrorValues.SpellEnd };

            run.Append(text);

            paragraph4.Append(paragraphProperties);
            paragraph4.Append(proofError);
            paragraph4.Append(run);
            paragraph4.Append(proofError2);

            tableCell.Append(tableCellProperties);
            tableCell.Append(paragraph);
            tableCell.Append(paragraph2);
            tableCell.Append(paragraph3);
            tableCell.Append(paragraph4);

            tableRow.Append(tableRowProperties);
            tableRow.Append(tableCell);

            table.Append(tableProperties);
            table.Append(tableGrid);
            table.Append(tableRow);

            // The table is appended after everything already in the body.
            this.mWordDocument.MainDocumentPart.Document.Body.Append(table);
        }

        /// <summary>
        /// Add a Word Body to the output Word Document
        /// </summary>
        /// <param name="body"></param>
        [ExcludeFromCodeCoverage]
        public void AddWordDocBody(Body body)
        {
            // A null body is rejected before the package is checked.
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            ValidateInitialized();
            // The part's entire Document is replaced, so anything appended to an earlier Document
            // is dropped; call this before the Add* methods.
            this.mWordDocument.MainDocumentPart.Document = new Document(body);
        }

        /// <summary>
        /// Save the Word Document
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void SaveWordDocument()
        {
            // Checks only the package; MainDocumentPart.Document must already have been set by
            // AddWordDocBody.
            ValidateInitialized();
            // Saves the main document part's XML; the package itself is closed by Dispose.
            this.mWordDocument.MainDocumentPart.Document.Save();
        }

        /// <summary>
        /// Helper function to generate paragraph properties
        /// </summary>
        /// <param name="justification"></param>
        /// <param name="fontSize"></param>
        /// <param name="font"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        private ParagraphProperties GenerateParagraphProperties(JustificationValues justification, int fontSize = 10, string font = "Arial")
        {
            // Font Size needs to be 2x
            fontSize *= 2;

            // These properties format only the paragraph mark through ParagraphMarkRunProperties,
            // not the runs; each Add* method sets its run formatting separately.
            ParagraphProperties pp = new ParagraphProperties();

            // Text Justification
            Justification just = new Justification() { Val = justification };

            // Run Properties
            ParagraphMarkRunProperties paragraphMarkRunProps = new ParagraphMarkRunProperties();

            RunFonts runFont = new RunFonts
            {
                Ascii = font,
                HighAnsi = font,
                ComplexScript = font
            };

            Bold bold = new Bold();
            FontSize rFont = new FontSize { Val = fontSize.ToString() };
            FontSizeComplexScript rFonts = new FontSizeComplexScript { Val = fontSize.ToString() };

            paragraphMarkRunProps.Append(runFont);
            paragraphMarkRunProps.Append(bold);
            paragraphMarkRunProps.Append(rFont);
            paragraphMarkRunProps.Append(rFonts);

            // Justification must come before the paragraph mark's run properties, which the schema
            // requires to be the last child of the paragraph properties.
            pp.Append(just);
            pp.Append(paragraphMarkRunProps);

            return pp;
        }

        /// <summary>
        /// Guard shared by the public members: it throws ApplicationException when Initialize has
        /// not run or Dispose has cleared the package.
        /// </summary>
        private void ValidateInitialized()
        {
            if (mWordDocument == null)
            {
                throw new ApplicationException("Word document not created.");
            }
        }
    }
}
