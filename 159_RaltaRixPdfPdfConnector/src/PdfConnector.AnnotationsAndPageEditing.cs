/*
 * Adds annotation lookup and editing, redaction, form flattening, and page insertion, appending
 * and extraction to the PdfConnector partial class. Lookups read the connector's own page objects
 * in mPages, using 1-based inclusive page ranges that become 0-based indices. Annotation edits go
 * to the PdfSharp document in mSharpDoc and are mirrored into mPages, then MarkDirty is called.
 * Redaction runs between SyncFusionStart and either SyncFusionEnd or SyncFusionReset. Flattening,
 * inserting and appending save mSharpDoc to bytes and call Reload, so the page model is rebuilt
 * from the changed document. Overloads that take an input file name build a temporary PdfConnector
 * on that file and delegate to the instance method.
 */
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using Syncfusion.Pdf.Parsing;

namespace RaltaRix.Pdf.PdfConnector;

public partial class PdfConnector
{
    #region Get Annotations

    /// <summary>
    /// Returns the first annotation of the first page in the range that has any, taken from that
    /// page's collection order. The range is 1-based and inclusive. An endPage below startPage,
    /// including an endPage of 0, fails the third check.
    /// </summary>
    [Description("Get the first found annotation.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotation(int startPage, int endPage, out PdfAnnotation? annotation)
    {
        EnsureOpen();

        // Assigned before validation so every false return leaves the out value null.
        annotation = null;

        if (startPage < 1)
        {
            throw new ArgumentException(@"Start page must be at least 1.", @"startPage");
        }

        if (endPage > mPages.Length)
        {
            throw new ArgumentException(@"End page cannot be greater than the number of pages in the PDF.", @"endPage");
        }

        if (startPage > endPage)
        {
            throw new ArgumentException(@"Start page cannot be greater than end page.", @"startPage");
        }

        // Converts the 1-based range to array indices: startPage 2 and endPage 4 scan mPages[1]
        // through mPages[3].
        for (var curPage = startPage - 1; curPage < endPage; curPage++)
        {
            var page = mPages[curPage];
            if (page.Annotations.Count > 0)
            {
                annotation = page.Annotations[0];
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches the whole document. On a zero-page document endPage is 0, so the
    /// start-greater-than-end check throws rather than returning false.
    /// </summary>
    [Description("Get the first found annotation.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotation(AnnotationType annotationType, out PdfAnnotation? annotation)
    {
        EnsureOpen();

        return GetAnnotation(annotationType, 1, mPages.Length, out annotation);
    }

    /// <summary>
    /// Searches from startPage through the last page; startPage beyond the page count throws via
    /// the start/end check.
    /// </summary>
    [Description("Get the first found annotation.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotation(AnnotationType annotationType, int startPage, out PdfAnnotation? annotation)
    {
        EnsureOpen();

        return GetAnnotation(annotationType, startPage, mPages.Length, out annotation);
    }

    /// <summary>
    /// Scans pages in order and each page's annotations in collection order, stopping at the first
    /// one whose AnnotationType matches.
    /// </summary>
    [Description("Get the first found annotation.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotation(AnnotationType annotationType, int startPage, int endPage, out PdfAnnotation? annotation)
    {
        EnsureOpen();

        annotation = null;

        if (startPage < 1)
        {
            throw new ArgumentException(@"Start page must be at least 1.", @"startPage");
        }

        if (endPage > mPages.Length)
        {
            throw new ArgumentException(@"End page cannot be greater than the number of pages in the PDF.", @"endPage");
        }

        if (startPage > endPage)
        {
            throw new ArgumentException(@"Start page cannot be greater than end page.", @"startPage");
        }

        for (var curPage = startPage - 1; curPage < endPage; curPage++)
        {
            var page = mPages[curPage];
            foreach (var a in page.Annotations)
            {
                if (a.AnnotationType != annotationType)
                {
                    continue;
                }

                annotation = a;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects every annotation in the document; the out array is empty rather than null when
    /// nothing is found.
    /// </summary>
    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        return GetAnnotations(1, mPages.Length, out annotations);
    }

    /// <summary>
    /// Collects annotations from startPage through the last page.
    /// </summary>
    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(int startPage, out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        return GetAnnotations(startPage, mPages.Length, out annotations);
    }

    /// <summary>
    /// Gathers each page's annotations in page order into a new array. The result is true only when
    /// at least one was found. Later Annotate or DeleteAnnotation calls do not change an array
    /// already returned.
    /// </summary>
    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(int startPage, int endPage, out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        var annotationList = new List<PdfAnnotation>();
        annotations = Array.Empty<PdfAnnotation>();

        if (startPage < 1)
        {
            throw new ArgumentException(@"Start page must be at least 1.", @"startPage");
        }

        if (endPage > mPages.Length)
        {
            throw new ArgumentException(@"End page cannot be greater than the number of pages in the PDF.", @"endPage");
        }

        if (startPage > endPage)
        {
            throw new ArgumentException(@"Start page cannot be greater than end page.", @"startPage");
        }

        for (var curPage = startPage - 1; curPage < endPage; curPage++)
        {
            var page = mPages[curPage];
            annotationList.AddRange(page.Annotations);
        }

        annotations = annotationList.ToArray();

        return annotationList.Count > 0;
    }

    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(AnnotationType annotationType, out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        return GetAnnotations(annotationType, 1, mPages.Length, out annotations);
    }

    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(AnnotationType annotationType, int startPage, out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        return GetAnnotations(annotationType, startPage, mPages.Length, out annotations);
    }

    /// <summary>
    /// Reuses the unfiltered overload, so range validation and its exceptions come from there. That
    /// call's bool is ignored because the result is recomputed from the filtered list.
    /// </summary>
    [Description("Get all found annotations.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool GetAnnotations(AnnotationType annotationType, int startPage, int endPage, out PdfAnnotation[] annotations)
    {
        EnsureOpen();

        var annotationList = new List<PdfAnnotation>();

        GetAnnotations(startPage, endPage, out var pageAnnotations);

        foreach (var a in pageAnnotations)
        {
            if (a.AnnotationType == annotationType)
            {
                annotationList.Add(a);
            }
        }

        annotations = annotationList.ToArray();

        return annotationList.Count > 0;
    }

    #endregion

    #region Add Annotation

    /// <summary>
    /// Creates a Text or Highlight annotation on the 1-based page inside the given bounds. The
    /// read-only check runs before EnsureOpen and page validation, so a read-only connector returns
    /// false even for an invalid page number. Whitespace-only or null text becomes an empty string.
    /// </summary>
    [Description("Add an annotation to a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool Annotate(AnnotationType annotationType, int pageNumber, string annotationText, float left, float right, float top, float bottom, Color color)
    {
        if (ReadOnly)
        {
            Diagnostic.TraceError(TraceCategory.PDF, this, "Attempt to annotate read only PDF ignored.");
            return false;
        }

        if (string.IsNullOrWhiteSpace(annotationText))
        {
            annotationText = string.Empty;
        }

        EnsureOpen();

        if (pageNumber < 1)
        {
            throw new ArgumentException(@"Page number must be at least 1.", @"pageNumber");
        }

        if (pageNumber > mPages.Length)
        {
            throw new ArgumentException(@"Page number cannot be greater than the number of pages in the PDF.", @"pageNumber");
        }

        try
        {
            // Assumes mSharpDoc.Pages and mPages hold the same pages at the same indices; both are
            // addressed with pageNumber - 1 below.
            var page = mSharpDoc.Pages[pageNumber - 1];
            // The rectangle is built from the (left, bottom) and (right, top) corner points, so
            // callers pass bounds in that sense.
            var rect = new PdfRectangle(new XPoint(left, bottom), new XPoint(right, top));
            PdfSharp.Pdf.Annotations.PdfAnnotation annotation;

            switch (annotationType)
            {
                case AnnotationType.Text:
                    // Text notes use the caller's RGB at full opacity (alpha 255); any alpha in
                    // the supplied Color is discarded.
                    var textAnnotation = new PdfTextAnnotation
                    {
                        Title = @"Note",
                        Subject = @"Note",
                        Contents = annotationText,
                        Icon = PdfTextAnnotationIcon.Note,
                        Color = XColor.FromArgb(255, color.R, color.G, color.B),
                        Rectangle = rect
                    };
                    annotation = textAnnotation;
                    break;

                case AnnotationType.Highlight:
                    // Highlights use alpha 128 so the marked content stays visible. Their quad
                    // points are set from the same rectangle, so the highlighted area matches the
                    // annotation bounds.
                    var highlightAnnotation = new PdfHighlightAnnotation
                    {
                        Title = @"Note",
                        Subject = @"Note",
                        Contents = annotationText,
                        Color = XColor.FromArgb(128, color.R, color.G, color.B),
                        Rectangle = rect
                    };
                    highlightAnnotation.SetQuadPoints(rect);
                    annotation = highlightAnnotation;
                    break;

                default:
                    // This throw is inside the try, so the catch below handles it: the caller gets
                    // false and a published exception, not an ArgumentException.
                    throw new ArgumentException($@"AnnotationType {annotationType} is not valid for creating an annotation.");
            }

            // Added to the PdfSharp page so it is written out on save.
            page.Annotations.Add(annotation);

            // Also recorded on the connector page, wrapping the PdfSharp annotation, so lookups
            // see it without a reload and DeleteAnnotation can remove both through BaseAnnotation.
            mPages[pageNumber - 1].Annotations.Add(new PdfAnnotation(annotation, annotationType, annotationText, pageNumber, left, right, top, bottom, color));
            MarkDirty();
            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting create annotation.");
            Diagnostic.PublishException(ex);
            return false;
        }
    }

    /// <summary>
    /// Annotates the bounds of a line. Unlike a bad page number, which yields false, a null line
    /// throws. The line's own PageNumber picks the page.
    /// </summary>
    [Description("Add an annotation to a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool Annotate(PdfLine line, AnnotationType annotationType, string annotationText, Color color)
    {
        if (line == null)
        {
            throw new ArgumentNullException(nameof(line));
        }

        EnsureOpen();
        return Annotate(annotationType, line.PageNumber, annotationText, line.Left, line.Right, line.Top, line.Bottom, color);
    }

    /// <summary>
    /// Annotates the bounds of a segment on the segment's own page; null throws.
    /// </summary>
    [Description("Add an annotation to a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool Annotate(PdfSegment segment, AnnotationType annotationType, string annotationText, Color color)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(nameof(segment));
        }

        EnsureOpen();
        return Annotate(annotationType, segment.PageNumber, annotationText, segment.Left, segment.Right, segment.Top, segment.Bottom, color);
    }

    /// <summary>
    /// Annotates the bounds of a word on the word's own page; null throws.
    /// </summary>
    [Description("Add an annotation to a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool Annotate(PdfWord word, AnnotationType annotationType, string annotationText, Color color)
    {
        if (word == null)
        {
            throw new ArgumentNullException(nameof(word));
        }

        EnsureOpen();
        return Annotate(annotationType, word.PageNumber, annotationText, word.Left, word.Right, word.Top, word.Bottom, color);
    }

    /// <summary>
    /// Annotates the bounds of a phrase on the phrase's own page; null throws.
    /// </summary>
    [Description("Add an annotation to a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool Annotate(PdfPhrase phrase, AnnotationType annotationType, string annotationText, Color color)
    {
        if (phrase == null)
        {
            throw new ArgumentNullException(nameof(phrase));
        }

        EnsureOpen();
        return Annotate(annotationType, phrase.PageNumber, annotationText, phrase.Left, phrase.Right, phrase.Top, phrase.Bottom, color);
    }

    #endregion

    #region Delete Annotation

    /// <summary>
    /// Finds both page lists through the annotation's 1-based PageNumber. It removes the wrapped
    /// PdfSharp annotation from the document page and the wrapper from the connector page, then
    /// marks the connector dirty. The outcome of both removals is not checked, so the method
    /// returns true even if neither list held the item.
    /// </summary>
    [Description("Delete an annotation.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool DeleteAnnotation(PdfAnnotation annotation)
    {
        var page = mSharpDoc.Pages[annotation.PageNumber - 1];
        page.Annotations.Remove(annotation.BaseAnnotation);
        mPages[annotation.PageNumber - 1].Annotations.Remove(annotation);
        MarkDirty();
        return true;
    }
    #endregion

    #region Redaction

    /// <summary>
    /// Uses the connector's RedactionColor.
    /// </summary>
    [Description("Redact all the landmarks for the current document type.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool Redact()
    {
        return Redact(RedactionColor);
    }

    /// <summary>
    /// Redacts each TextLandmark flagged ForRedaction in the detected document type. It returns
    /// false when read-only or when no document type was detected. The landmark's value rectangle
    /// is narrowed to float and handed to RedactOne on the landmark's page.
    /// </summary>
    [Description("Redact all the landmarks for the current document type.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool Redact(Color color)
    {
        if (ReadOnly)
        {
            Diagnostic.TraceError(TraceCategory.PDF, this, "Attempt to redact read only PDF ignored.");
            return false;
        }

        var documentType = DetectedDocumentType;
        if (documentType == null)
        {
            return false;
        }

        try
        {
            //Make all changes using Syncfusion first, then make a single change in PdfSharp
            //because we loose fidelity when loading the Syncfusion doc into PdfSharp
            SyncFusionStart();

            // Records whether any landmark qualified; it decides between committing and resetting
            // below.
            var foundRects = false;
            foreach (var value in documentType.AllValuesList)
            {
                if (value is not TextLandmark landmark || !landmark.ForRedaction)
                {
                    continue;
                }

                var rect = landmark.GetValueRect(false);
                RedactOne(landmark.PageNumber, (float)rect.Left, (float)rect.Top, (float)rect.Right, (float)rect.Bottom, color);
                foundRects = true;
            }

            // Both branches return true, so true does not mean anything was redacted, only that no
            // exception occurred.
            if (foundRects)
            {
                SyncFusionEnd();
            }
            else
            {
                SyncFusionReset();
            }
            return true;
        }
        catch (Exception ex)
        {
            // Reset on failure so a partly built Syncfusion edit is not carried into later calls.
            SyncFusionReset();
            Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to redact landmarks.");
            Diagnostic.PublishException(ex);
            return false;
        }
    }

    /// <summary>
    /// Uses RedactionColor. Argument order here is left, top, right, bottom, unlike Annotate's
    /// left, right, top, bottom.
    /// </summary>
    [Description("Redact a rectangle on a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool RedactRectangle(int pageNumber, float left, float top, float right, float bottom)
    {
        return RedactRectangle(pageNumber, left, top, right, bottom, RedactionColor);
    }

    /// <summary>
    /// Page validation sits outside the try, so a bad page number throws to the caller. A failure
    /// during the redaction itself resets the Syncfusion state and returns false.
    /// </summary>
    [Description("Redact a rectangle on a page.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool RedactRectangle(int pageNumber, float left, float top, float right, float bottom, Color color)
    {
        if (ReadOnly)
        {
            Diagnostic.TraceError(TraceCategory.PDF, this, "Attempt to redact read only PDF ignored.");
            return false;
        }

        EnsureOpen();

        if (pageNumber < 1)
        {
            throw new ArgumentException(@"Page number must be at least 1.", nameof(pageNumber));
        }

        if (pageNumber > mPages.Length)
        {
            throw new ArgumentException(@"Page number cannot be greater than the number of pages in the PDF.", nameof(pageNumber));
        }

        try
        {
            SyncFusionStart();

            RedactOne(pageNumber, left, top, right, bottom, color);

            SyncFusionEnd();

            return true;
        }
        catch (Exception ex)
        {
            SyncFusionReset();
            Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to redact.");
            Diagnostic.PublishException(ex);
            return false;
        }
    }

    /// <summary>
    /// Flattens form fields by a round trip. It saves mSharpDoc to memory, loads those bytes into a
    /// Syncfusion PdfLoadedDocument, flattens there, saves to a temporary file, and reloads this
    /// connector from that file's bytes. The connector then works on the flattened document, and
    /// the temporary file is deleted before the reload.
    /// </summary>
    [Description("Flatten the form fields.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool FlattenFields()
    {
        EnsureOpen();

        // Held outside the try so the finally block can dispose whatever is still non-null after a
        // failure part way through.
        PdfLoadedDocument? loadedDoc = null;
        MemoryStream? mem = null;
        MemoryStream? flattenedMem = null;

        try
        {
            //flatten, saveas to mem
            mem = new MemoryStream();

            //Remove the perms entry if it exists when the doc is dirty... as this will break document signatures
            if (mIsDirty && mSharpDoc.Internals.Catalog.Elements.ContainsKey("/Perms"))
            {
                mSharpDoc.Internals.Catalog.Elements.Remove("/Perms");
            }

            // Captures the current in-memory state, including unsaved annotations and the /Perms
            // removal above, as input for Syncfusion.
            mSharpDoc.Save(mem);

            loadedDoc = new PdfLoadedDocument(mem);
            loadedDoc.Form.FlattenFields();

            //Can't seem to get the doc to save with the default load mechananism, so write to the hard drive then load the file
            var filename = $@"{Path.GetTempPath()}{Guid.NewGuid()}.pdf";
            loadedDoc.Save(filename);

            var flattenedBytes = File.ReadAllBytes(filename);
            File.Delete(filename);

            flattenedMem = new MemoryStream(flattenedBytes);

            //"Reload" into this PdfConnector object.  Must do this since we stream in the file
            Reload(flattenedMem, true, true);

            // Each resource is disposed and then nulled so the finally block skips it on the
            // success path.
            flattenedMem.Dispose();
            flattenedMem = null;
            mem.Dispose();
            mem = null;

            loadedDoc.Close();
            loadedDoc.Dispose();
            loadedDoc = null;

            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to flatten fields.");
            Diagnostic.PublishException(ex);
            return false;
        }
        finally
        {
            flattenedMem?.Dispose();
            mem?.Dispose();
            loadedDoc?.Dispose();
        }
    }

    #endregion

    /// <summary>
    /// Returns the connector's page object for a 1-based page number and throws outside 1..page
    /// count.
    /// </summary>
    [Description("Get the page object corresponding to the page number.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public PdfPage GetPage(int pageNumber)
    {
        EnsureOpen();

        if (pageNumber < 1)
        {
            throw new ArgumentException(@"Page number must be at least 1.", @"pageNumber");
        }

        if (pageNumber > mPages.Length)
        {
            throw new ArgumentException(@"Page number cannot be greater than the number of pages in the PDF.", @"pageNumber");
        }

        return mPages[pageNumber - 1];
    }

    /// <summary>
    /// Produces the detected document type's landmark table and the type's name. With no detected
    /// type it returns false with an empty table and an empty name.
    /// </summary>
    [Description("Return a table of form field and landmark data based on the currently matched document type.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool GetValues(out DataTable resultTable, out string documentType)
    {
        EnsureOpen();

        if (DetectedDocumentType == null)
        {
            resultTable = new DataTable();
            documentType = string.Empty;
            return false;
        }

        resultTable = DetectedDocumentType.GetLandmarkDataTable();

        // Removes columns 12 down to 3, descending so earlier removals do not shift the indices
        // still to be removed. Columns 0 to 2 and any beyond 12 remain: a 15-column table keeps
        // its original columns 0, 1, 2, 13 and 14. The table needs at least 13 columns or RemoveAt
        // throws.
        for (var i = 12; i >= 3; i--)
        {
            resultTable.Columns.RemoveAt(i);
        }

        documentType = DetectedDocumentTypeName;

        return true;
    }

    /// <summary>
    /// Copies the document type's thresholds and rectangle setting onto this connector before any
    /// load, so the next load uses them.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public bool LoadDocumentType(DocumentType documentType, bool loadTemplateFile)
    {
        LineThreshold = documentType.InternalLineThreshold;
        SegmentThreshold = documentType.InternalSegmentThreshold;
        WordThreshold = documentType.InternalWordThreshold;
        IncludeRectangles = documentType.InternalIncludeRectangles;

        // When a different template file must be loaded, the method assigns FileName and returns
        // mIsOpen as it stands after that assignment. Otherwise it reloads the current document.
        if (loadTemplateFile && FileName != documentType.TemplateFilePath)
        {
            FileName = documentType.TemplateFilePath;
            return mIsOpen;
        }
        return Reload();
    }

    /// <summary>
    /// Highlights every cell of every drawn table on a page. pageIdx is 1-based: it indexes Pages
    /// with pageIdx - 1 and is passed to Annotate as a page number.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public void HighlightCells(int pageIdx)
    {
        var colorIdx = 0;
        // Cycles four colours: successive calls give Azure, LightGreen, LightPink, BlanchedAlmond,
        // then Azure again. The default case sets colorIdx to -1 so the increment below returns it
        // to 0.
        Color NextColor()
        {
            Color color;
            switch (colorIdx)
            {
                case 0:
                    color = Color.Azure;
                    break;
                case 1:
                    color = Color.LightGreen;
                    break;
                case 2:
                    color = Color.LightPink;
                    break;
                default:
                    color = Color.BlanchedAlmond;
                    colorIdx = -1;
                    break;
            }
            ++colorIdx;
            return color;
        }

        var page = Pages[pageIdx - 1];

        for (var tableIdx = 0; tableIdx < page.TableCount; ++tableIdx)
        {
            var table = page.DrawnTables[tableIdx];

            for (var cellIdx = 0; cellIdx < table.Cells.Count; cellIdx++)
            {
                var cell = table.Cells[cellIdx];
                // Passes the cell corners in the order shown. Annotate's bool result is ignored,
                // so a failed cell does not stop the rest.
                Annotate(AnnotationType.Highlight, pageIdx, "", (float)cell.BottomRight.X, (float)cell.TopLeft.X, (float)cell.BottomRight.Y, (float)cell.TopLeft.Y, NextColor());
            }
        }
    }

    /// <summary>
    /// Inserts every page of another PDF before a 1-based page of this document. A missing file or
    /// an out-of-range position is logged and returns false rather than throwing.
    /// </summary>
    [Description("Inserts specified pdf into the pdf loaded in the PdfConnector.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool InsertPages(int insertBeforePage, string fileToInsert)
    {
        EnsureOpen();

        if (!File.Exists(fileToInsert))
        {
            Diagnostic.TraceError(TraceCategory.PDF, "Error: File '" + fileToInsert + "' was not found");
            return false;
        }

        // Allowed positions run from 1 to PageCount + 1; PageCount + 1 places the new pages after
        // the last page.
        if (insertBeforePage <= 0 || insertBeforePage > mSharpDoc.PageCount + 1)
        {
            Diagnostic.TraceError(TraceCategory.PDF, $"Error: insertBeforePage {insertBeforePage} is not valid");
            return false;
        }

        try
        {
            using (var sharpDoc = OpenSharpDocForImport(fileToInsert))
            {
                for (var i = 0; i < sharpDoc.PageCount; i++)
                {
                    // Each source page i goes to index insertBeforePage - 1 + i, keeping source
                    // order. With insertBeforePage 3 and two source pages, they land at indices 2
                    // and 3 and become pages 3 and 4.
                    mSharpDoc.InsertPage(insertBeforePage + i - 1, sharpDoc.Pages[i]);
                }
            }

            //Load into this object
            using (var mem = new MemoryStream())
            {
                // Saving and reloading rebuilds mPages from the changed PdfSharp document so page
                // lookups match the new page count.
                mSharpDoc.Save(mem);
                Reload(mem, true, true);
            }
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, $"Error inserting pdf: {ex}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Opens inputFileName in a temporary connector, inserts pages there, and calls Save on it. The
    /// result is false if either step fails. Only the three thresholds are copied from this
    /// connector.
    /// </summary>
    [Description("Insert a pdf file into another input file.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool InsertPages(string inputFileName, int insertBeforePage, string fileToInsert)
    {
        using var con = new PdfConnector
        {
            //bypass initialize which would load a connection name
            mInitializationComplete = true,

            LineThreshold = LineThreshold,
            SegmentThreshold = SegmentThreshold,
            WordThreshold = WordThreshold,
            FileName = new ComponentModel.ExpandableFilePath(inputFileName)
        };
        if (!con.InsertPages(insertBeforePage, fileToInsert))
        {
            return false;
        }

        return con.Save();
    }

    /// <summary>
    /// Adds every page of another PDF after the current last page in source order, then saves to
    /// memory and reloads so mPages matches. A missing file or any exception is logged and returns
    /// false.
    /// </summary>
    [Description("Appends specified pdf to the pdf loaded in the PdfConnector.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool AppendPages(string fileToAppend)
    {
        EnsureOpen();
        if (!File.Exists(fileToAppend))
        {
            Diagnostic.TraceError(TraceCategory.PDF, "Error: File '" + fileToAppend + "' was not found");
            return false;
        }

        try
        {
            using (var sharpDoc = OpenSharpDocForImport(fileToAppend))
            {
                foreach (var page in sharpDoc.Pages.Cast<PdfSharp.Pdf.PdfPage>())
                {
                    mSharpDoc.AddPage(page);
                }
            }

            //Load into this object
            using (var mem = new MemoryStream())
            {
                mSharpDoc.Save(mem);
                Reload(mem, true, true);
            }
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, $"Error appending pdf: {ex}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens inputFileName in a temporary connector, appends the other file's pages, and calls Save
    /// on that connector; this connector's document is not touched.
    /// </summary>
    [Description("Append a pdf file to the end of an input file.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool AppendPages(string inputFileName, string fileToAppend)
    {
        using var con = new PdfConnector
        {
            //bypass initialize which would load a connection name
            mInitializationComplete = true,

            LineThreshold = LineThreshold,
            SegmentThreshold = SegmentThreshold,
            WordThreshold = WordThreshold,
            FileName = new ComponentModel.ExpandableFilePath(inputFileName)
        };
        if (!con.AppendPages(fileToAppend))
        {
            return false;
        }

        return con.Save();
    }

    /// <summary>
    /// Selects pages by searching for text and writes them through ExtractSingleFile or
    /// ExtractFilePerPage. It returns false when the text is not found at all. With adjacent set,
    /// only the first run of consecutive matching pages is used, padded by pagesBefore and
    /// pagesAfter. Otherwise every match is padded.
    /// </summary>
    [Description("Extracts pages from the pdf loaded in the PdfConnector if they contain a specified string.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool ExtractPagesWithText(string outputFileName, bool singleFile, string textToFind, bool adjacent, int pagesBefore, int pagesAfter)
    {
        EnsureOpen();
        try
        {
            // One flag per page, indexed 0-based; pages still false at the end are left out of the
            // output.
            var selectedPages = new bool[mPages.Length];

            if (adjacent)
            {
                if (!FindPage(textToFind, 1, mPages.Length, out var foundPage))
                {
                    Diagnostic.TraceVerbose(TraceCategory.PDF, textToFind + " was not found in the Pdf");
                    return false;
                }
                selectedPages[foundPage - 1] = true;
                var curFoundPage = foundPage + 1;
                // Marks up to pagesBefore pages before the match and stops at the first page. With
                // foundPage 4 and pagesBefore 1 the loop marks index 2, page 3. With pagesBefore 0
                // it marks nothing.
                for (var i = foundPage - 2; i > foundPage - pagesBefore - 2; i--)
                {
                    if (i < 0)
                    {
                        break;
                    }

                    selectedPages[i] = true;
                }

                // Extends the run one page at a time while the next page also contains the text;
                // the first page without it ends the run.
                while (true)
                {
                    if (curFoundPage > mPages.Length || !FindPage(textToFind, curFoundPage, curFoundPage, out foundPage))
                    {
                        break;
                    }
                    selectedPages[foundPage - 1] = true;
                    ++curFoundPage;
                }

                // Marks up to pagesAfter pages after the run. Example on 10 pages, text on pages
                // 4, 5 and 8, pagesBefore 1, pagesAfter 2: this mode selects pages 3 to 7, and
                // page 8 is not selected.
                for (var i = curFoundPage; i < curFoundPage + pagesAfter; i++)
                {
                    if (i > mPages.Length)
                    {
                        break;
                    }

                    selectedPages[i - 1] = true;
                }
            }
            else
            {
                if (!FindPage(textToFind, 1, mPages.Length, out var foundPage))
                {
                    Diagnostic.TraceVerbose(TraceCategory.PDF, textToFind + " was not found in the Pdf");
                    return false;
                }
                // Each match marks itself and its padding, then the search resumes from the next
                // page. With the same example this mode selects pages 3 to 10, because the match
                // on page 8 adds pages 7, 9 and 10.
                while (true)
                {
                    selectedPages[foundPage - 1] = true;
                    for (var i = foundPage - 2; i > foundPage - pagesBefore - 2; i--)
                    {
                        if (i < 0)
                        {
                            break;
                        }

                        selectedPages[i] = true;
                    }

                    for (var i = foundPage; i < foundPage + pagesAfter; i++)
                    {
                        if (i >= mPages.Length)
                        {
                            break;
                        }

                        selectedPages[i] = true;
                    }

                    var nextPageNum = foundPage + 1;
                    // FindPage writes the next match into foundPage; the loop ends when no match
                    // remains or the last page was just handled.
                    if (nextPageNum > mPages.Length || !FindPage(textToFind, nextPageNum, mPages.Length, out foundPage))
                    {
                        break;
                    }
                }
            }

            var output = CalculateOutputName(outputFileName);
            if (singleFile)
            {
                ExtractSingleFile(output, selectedPages);
            }
            else
            {
                ExtractFilePerPage(output, selectedPages);
            }
            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, $"Error extracting pages by text: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Runs the text-based extraction on inputFileName in a temporary connector and does not call
    /// Save on that connector.
    /// </summary>
    [Description("Extracts pages from the input pdf file if they contain a specified string.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool ExtractPagesWithText(string inputFileName, string outputFileName, bool singleFile, string textToFind, bool adjacent, int pagesBefore, int pagesAfter)
    {
        using var con = new PdfConnector
        {
            //bypass initialize which would load a connection name
            mInitializationComplete = true,

            LineThreshold = LineThreshold,
            SegmentThreshold = SegmentThreshold,
            WordThreshold = WordThreshold,
            FileName = new ComponentModel.ExpandableFilePath(inputFileName)
        };
        return con.ExtractPagesWithText(outputFileName, singleFile, textToFind, adjacent, pagesBefore, pagesAfter);
    }

    /// <summary>
    /// Writes chosen pages using the same flag array as text extraction. A null or empty pageList
    /// selects every page. Otherwise each parsed pair is a 1-based inclusive range: (1,3) and (5,5)
    /// select pages 1, 2, 3 and 5.
    /// </summary>
    [Description("Extracts pages from the pdf loaded in the PdfConnector, and save them in the output file specified.")]
    [MemberVisibility(MemberVisibilityLevel.Published)]
    public bool ExtractPages(string outputFileName, bool singleFile, string pageList)
    {
        EnsureOpen();
        try
        {
            var output = CalculateOutputName(outputFileName);
            var selectedPages = new bool[mPages.Length];
            if (string.IsNullOrEmpty(pageList))
            {
                for (var i = 0; i < mPages.Length; i++)
                {
                    selectedPages[i] = true;
                }
            }
            else
            {
                var parsedList = ParsePdfPageValues(pageList);
                foreach (var curPages in parsedList)
                {
                    for (var i = curPages.Item1; i <= curPages.Item2; i++)
                    {
                        // A parsed page outside 1..page count makes this index throw. The catch
                        // then logs it and returns false before any output is written.
                        selectedPages[i - 1] = true;
                    }
                }
            }
            if (singleFile)
            {
                ExtractSingleFile(output, selectedPages);
            }
            else
            {
                ExtractFilePerPage(output, selectedPages);
            }
        }
        catch (Exception ex)
        {
            Diagnostic.TraceError(TraceCategory.PDF, $"Error saving PDF: {ex}");
            return false;
        }
        return true;
    }
}
