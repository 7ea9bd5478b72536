/*
 * Describes one kind of PDF document for the parent PdfConnector: its landmark values, the text
 * and form-field identifiers, and the thresholds used when grouping characters into words, lines
 * and segments. The parent connector is found through the component index service obtained from
 * the Site. Redaction, OMR reading and scale calculation all return a fallback result when that
 * parent is missing or is not a PdfConnector. The per-page identifier lookups and the X/Y scale
 * are computed lazily and cached. OMR results are recognized in one batch for all OMR landmarks on
 * the first request and kept until the connector reports a file name change. OnOpened and OnClosed
 * toggle IsCreated and raise the DocumentOpened and DocumentClosed events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Design;
using RaltaRix.ComponentModel;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using System.ComponentModel.Design;
using RaltaRix.OCR;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    ///   Helper class that represents a single document type including all the landmarks
    ///   that should be searched for.  Is a component to allow the values to be viewed in the
    ///   designer's properties grid.
    /// </summary>
    [DesignerAttribute("RaltaRix.Pdf.PdfConnector.Design.DocumentTypeDesigner, RaltaRix.Pdf.PdfConnector.Design")]
    [ToolboxBitmap(typeof(DocumentType), "DocumentType.png")]
    [DefaultConnectableMember("DocumentOpened", MemberTypes.Event)]
    public class DocumentType : Component
    {
        #region Private Fields
        // the private class name used for debugging messages
        private const string ClassName = "DocumentType";

        // required services
        private IComponentIndexService mComponentIndexService = null;

        // scaling
        private bool mScaleCalculated = false;
        /// <summary>
        /// Set once this instance has attached its handler to the connector's FileOpened event in
        /// CalculateScale, so repeated scale calculations never subscribe a second time.
        /// </summary>
        private bool mFileOpenedSubscribed = false;
        /// <summary>
        /// Same guard for the FileNameChanged handler attached in GetOmrValue, which clears the
        /// cached OMR results.
        /// </summary>
        private bool mFileNameChangedSubscribed = false;
        /// <summary>
        /// Cached scale factors, valid only while mScaleCalculated is true; otherwise XScale and
        /// YScale recompute them when read.
        /// </summary>
        private float mXScale;
        private float mYScale;

        // WARNING: Do not use these hashtables directly, rather always use the TextIdentifiersByPage and FormFieldIdentifiersByPage properties
        private Dictionary<int, List<TextIdentifier>> mTextIdentifiersByPage = null;
        private Dictionary<int, List<FormFieldIdentifier>> mFormFieldIdentifiersByPage = null;

        // OMR
        private Dictionary<OmrLandmark, AbbyyOpticalMark> mRecognizedMarks;

        #endregion

        #region Public Events
        /// <summary>
        /// Fired when the this document type is detected.
        /// </summary>
        [Description("Fired when the this document type is detected."), MemberVisibility(MemberVisibilityLevel.Normal)]
        public event EventHandler DocumentOpened;

        /// <summary>
        /// Fired when this document type is no longer detected.
        /// </summary>
        [Description("Fired when this document type is no longer detected."), MemberVisibility(MemberVisibilityLevel.Normal)]
        public event EventHandler DocumentClosed;
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiate a <see cref="DocumentType"/> without a <see cref="TemplateFilePath"/>.
        /// </summary>
        public DocumentType()
            : this(string.Empty)
        {
        }

        /// <summary>
        ///   Create a new DocumentType, giving it a <see cref="TemplateFilePath"/> to a pdf
        ///   (may be empty string).
        /// </summary>
        /// <param name="fileName"></param>
        public DocumentType(string fileName)
        {
            // threshold defaults
            InternalLineThreshold = 2;
            InternalSegmentThreshold = 10;
            // InternalIncludeRectangles is not set here, so it keeps the bool default of false and
            // rectangles are excluded from table recognition until it is set to true.
            InternalWordThreshold = 2.2;

            // A new instance starts neither open nor disposed, with empty lists rather than null,
            // so the per-page lookups and the loops over AllValuesList work before anything is
            // added.
            IsCreated = false;
            IsDisposed = false;
            AllValuesList = new List<DocumentTypeValue>();
            AllTextIdentifiers = new List<TextIdentifier>();
            AllFormFieldIdentifiers = new List<FormFieldIdentifier>();

            // The string is converted to ExpandableFilePath by explicit cast, and the
            // parameterless constructor passes an empty string through this path.
            TemplateFilePath = (ExpandableFilePath)fileName;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the first disposing call does the work; IsDisposed is set before the values are
            // disposed, so a re-entrant Dispose reaching this instance skips straight to
            // base.Dispose.
            if (disposing && !IsDisposed)
            {
                IsDisposed = true;
                if (AllValuesList != null)
                {
                    // The values are disposed inside an ignore-changes scope; when one is already
                    // open it is reused rather than nested, and otherwise the finally block closes
                    // the scope even if a value's Dispose throws.
                    if (UndoMonitor.IgnoreChanges)
                    {
                        // Iterating from the end keeps the loop valid if a value removes itself
                        // from AllValuesList while disposing; null entries are skipped.
                        for (int i = AllValuesList.Count - 1; i >= 0; --i)
                        {
                            AllValuesList[i]?.Dispose();
                        }
                    }
                    else
                    {
                        UndoMonitor.BeginIgnoreChanges();
                        try
                        {
                            for (int i = AllValuesList.Count - 1; i >= 0; --i)
                            {
                                AllValuesList[i]?.Dispose();
                            }
                        }
                        finally
                        {
                            UndoMonitor.EndIgnoreChanges();
                        }
                    }
                }

                // Clears the cached service; a later Parent lookup fetches it from Site again if a
                // Site is still assigned.
                mComponentIndexService = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The file this document type was created with.
        /// </summary>
        [Description("The file this document type was created with."), DefaultValue(typeof(ExpandableFilePath), ""),
        MergableProperty(false), Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor)),
        FileNameDialog("PDF Files (*.pdf)|*.pdf"), MemberVisibility(MemberVisibilityLevel.Default)]
        public ExpandableFilePath TemplateFilePath {  get; set; }

        /// <summary>
        /// Get flag indicating whether this type is disposed.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Get indicator whether this document is currently open.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Normal)]
        public bool IsCreated { get; private set; }

        /// <summary>
        /// List of values of this document type,
        /// </summary>
        [ControlList(true), Browsable(false), MemberVisibility(MemberVisibilityLevel.Normal),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<DocumentTypeValue> AllValuesList { get; set; }

        /// <summary>
        /// Id of the connector parent.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default), HierarchyParent(true)]
        public ComponentIdentity ParentId { get; set; }

        /// <summary>
        /// Parent of the connector or null.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public IComponent Parent
        {
            // Resolves the parent by ParentId through the index service; this is null when the
            // component has no Site or the service is unavailable, and every connector-dependent
            // method treats that as having no connector.
            get { return ComponentIndexService?.GetInstance(ParentId); }
        }

        /// <summary>
        /// This threshold determines when two consecutive characters are from the same line.
        /// </summary>
        [Description("Threshold to determine a new line."),
        Browsable(true), MemberVisibility(MemberVisibilityLevel.Normal)]
        public double LineThreshold
        {
            // Read-only view for the property grid; the settable value lives in
            // InternalLineThreshold, and the same pattern holds for the segment and word
            // thresholds below.
            get { return InternalLineThreshold; }
        }

        /// <summary>
        /// This threshold determines if two text segments are from the same row. If the left
        /// offset of the second segment is higher than the right offset of the first, a new
        /// line will be started.
        /// </summary>
        [Description("Threshold to determine a new segment."),
        Browsable(true), MemberVisibility(MemberVisibilityLevel.Normal)]
        public double SegmentThreshold
        {
            get { return InternalSegmentThreshold; }
        }

        /// <summary>
        /// This threshold determines if two characters are the same word.
        /// </summary>
        [Description("Threshold to determine a new word."),
        Browsable(true), MemberVisibility(MemberVisibilityLevel.Normal)]
        public double WordThreshold
        {
            get { return InternalWordThreshold; }
        }

        /// <summary>
        /// Include rectangles in recognizing tables.
        /// </summary>
        [Description("Include rectangles in recognizing tables."),
        Browsable(true), MemberVisibility(MemberVisibilityLevel.Normal)]
        public bool IncludeRectangles
        {
            // Same pattern as the thresholds: the settable flag is InternalIncludeRectangles.
            get { return InternalIncludeRectangles; }
        }

        /// <summary>
        /// Internal line threshold.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public double InternalLineThreshold { get; set; }

        /// <summary>
        /// Internal segment threshold.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public double InternalSegmentThreshold { get; set; }

        /// <summary>
        /// Internal word threshold.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public double InternalWordThreshold { get; set; }

        /// <summary>
        /// Include rectangles flag.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public bool InternalIncludeRectangles { get; set; }

        /// <summary>
        /// Get a collection of all <see cref="Identifier"/>s for text fragments.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<TextIdentifier> AllTextIdentifiers { get; set; }

        /// <summary>
        /// Get a collection of all <see cref="Identifier"/>s for form fields.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<FormFieldIdentifier> AllFormFieldIdentifiers { get; set; }

        /// <summary>
        ///   Hashtable containing <see cref="TextIdentifier"/> under each page index as key.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<int, List<TextIdentifier>> TextIdentifiersByPage
        {
            get
            {
                // The cached grouping is returned once it holds at least one page, and it is not
                // rebuilt when AllTextIdentifiers changes afterwards; an empty or missing cache is
                // rebuilt on every access.
                if (mTextIdentifiersByPage != null && mTextIdentifiersByPage.Count > 0)
                    return mTextIdentifiersByPage;

                if (AllTextIdentifiers == null)
                    return null;

                // cache off text identifiers per page
                mTextIdentifiersByPage = new Dictionary<int, List<TextIdentifier>>();
                // Groups identifiers by PageNumber while keeping their list order within each
                // page; for example, identifiers on pages 1, 2, 1 give {1: [first, third], 2:
                // [second]}.
                foreach (TextIdentifier id in AllTextIdentifiers)
                {
                    if (!mTextIdentifiersByPage.ContainsKey(id.PageNumber))
                        mTextIdentifiersByPage.Add(id.PageNumber, new List<TextIdentifier>());

                    mTextIdentifiersByPage[id.PageNumber].Add(id);
                }

                return mTextIdentifiersByPage;
            }
        }

        /// <summary>
        ///   Hashtable containing <see cref="FormFieldIdentifier"/> under each page index as key.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<int, List<FormFieldIdentifier>> FormFieldIdentifiersByPage
        {
            get
            {
                // Same caching rule as TextIdentifiersByPage, applied to AllFormFieldIdentifiers.
                if (mFormFieldIdentifiersByPage != null && mFormFieldIdentifiersByPage.Count > 0)
                    return mFormFieldIdentifiersByPage;

                if (AllFormFieldIdentifiers == null)
                    return null;

                // cache off form field identifiers per page
                mFormFieldIdentifiersByPage = new Dictionary<int, List<FormFieldIdentifier>>();
                foreach (FormFieldIdentifier id in AllFormFieldIdentifiers)
                {
                    if (!mFormFieldIdentifiersByPage.ContainsKey(id.PageNumber))
                        mFormFieldIdentifiersByPage.Add(id.PageNumber, new List<FormFieldIdentifier>());

                    mFormFieldIdentifiersByPage[id.PageNumber].Add(id);
                }

                return mFormFieldIdentifiersByPage;
            }
        }

        /// <summary>
        /// <see cref="TextIdentifier"/> used for scale measurement.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TextIdentifier ZoomTextIdentifier
        {
            get
            {
                // Returns null when the stored index is past the end of the list, which makes
                // CalculateScale fall back to a scale of 1.
                if (AllTextIdentifiers == null || AllTextIdentifiers.Count <= ZoomIdentifierIndex)
                    return null;

                return AllTextIdentifiers[ZoomIdentifierIndex];
            }
            set
            {
                // Only the position in AllTextIdentifiers is stored, so after a reorder the zoom
                // identifier is whatever item then sits at that index.
                ZoomIdentifierIndex = AllTextIdentifiers.IndexOf(value);
            }

        }

        /// <summary>
        /// Index of the <see cref="ZoomTextIdentifier"/>.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public int ZoomIdentifierIndex { get; set; }

        /// <summary>
        /// Width of the <see cref="ZoomTextIdentifier"/>.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public float ReferenceWidth { get; set; }

        /// <summary>
        /// Height of the <see cref="ZoomTextIdentifier"/>.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default)]
        public float ReferenceHeight { get; set; }

        /// <summary>
        /// Calculated scale during runtime.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float XScale
        {
            get
            {
                // Computed on first read and again after the connector's FileOpened event clears
                // mScaleCalculated; fallback results of 1 are not marked as calculated, so each
                // read retries them.
                if (!mScaleCalculated)
                    CalculateScale();
                return mXScale;
            }
        }

        /// <summary>
        /// Calculated scale during runtime.
        /// </summary>
        [Browsable(false), MemberVisibility(MemberVisibilityLevel.Default),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float YScale
        {
            get
            {
                if (!mScaleCalculated)
                    this.CalculateScale();
                return mYScale;
            }
        }

        private IComponentIndexService ComponentIndexService
        {
            get
            {
                // Fetched from the Site on first use and cached; while the component has no Site
                // the lookup repeats on every call and yields null.
                if (mComponentIndexService == null)
                    mComponentIndexService = (Site as ISite)?.GetService<IComponentIndexService>(false);

                return mComponentIndexService;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Redact all the landmarks for this document type.
        /// </summary>
        [Description("Redact all the landmarks for this document type."), MemberVisibility(MemberVisibilityLevel.Normal)]
        public bool Redact()
        {
            // Uses the connector's configured RedactionColor; returns false when the parent is not
            // a PdfConnector.
            PdfConnector connector = Parent as PdfConnector;
            if (connector == null)
                return false;

            return this.Redact(connector.RedactionColor);
        }

        /// <summary>
        /// Redact all the landmarks for this document type.
        /// </summary>
        [Description("Redact all the landmarks for this document type."), MemberVisibility(MemberVisibilityLevel.Normal)]
        public bool Redact(Color color)
        {
            // Redaction applies only when the parent is a PdfConnector whose DetectedDocumentType
            // is this exact instance; otherwise nothing is touched and false is returned.
            PdfConnector connector = Parent as PdfConnector;
            if (connector == null)
                return false;

            // ensure this is the detected document type
            if (!object.ReferenceEquals(connector.DetectedDocumentType, this))
                return false;

            // The connector's sync session is opened before any RedactOne call. It is committed
            // with SyncFusionEnd only if a rectangle was queued, and reset both when nothing
            // matched and when an exception occurs, so no session is left open.
            try
            {
                //  start the sync
                connector.SyncFusionStart();

                // check for any redactions
                bool redactionOccured = false;
                // Only TextLandmark values flagged ForRedaction are redacted; other value kinds in
                // AllValuesList are ignored.
                foreach (DocumentTypeValue domLandmark in AllValuesList)
                {
                    TextLandmark landmark = domLandmark as TextLandmark;
                    if (landmark != null && landmark.ForRedaction)
                    {
                        // The value rectangle is fetched with false, and its edges are narrowed to
                        // float for RedactOne on the landmark's own page.
                        Position pos = landmark.GetValueRect(false);

                        connector.RedactOne(landmark.PageNumber, (float)pos.Left, (float)pos.Top,
                            (float)pos.Right, (float)pos.Bottom, color);
                        redactionOccured = true;
                    }
                }

                // redact the hunk
                if (redactionOccured)
                    connector.SyncFusionEnd();

                // reset the sync
                else
                    connector.SyncFusionReset();

                // True means the pass completed, including the case where no landmark needed
                // redaction.
                return true;
            }
            catch (Exception ex)
            {
                // reset the sync
                connector.SyncFusionReset();

                // error out
                Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to redact landmarks.");
                Diagnostic.PublishException(ex);
                // Failures are traced and published rather than thrown, so callers only see false.
                return false;
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Without a timeout argument, recognition runs with the fixed 300000 ms (five minute)
        /// limit applied in GetOmrValue.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public AbbyyOpticalMarkState GetOmrValue(OmrLandmark omrLandmark)
        {
            // Had to create this way because the old method call doesn't allow for new params
            return TryGetOmrValue(omrLandmark, false, 0);
        }

        /// <summary>
        /// Gets the value of the omr landmark.
        /// </summary>
        /// <param name="omrLandmark"></param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public AbbyyOpticalMarkState GetOmrValue(OmrLandmark omrLandmark, int miliseconds)
        {
            // Had to create this way because the old method call doesn't allow for new params
            return TryGetOmrValue(omrLandmark, true, miliseconds);
        }

        /// <summary>
        /// Returns DataTable populated with all VALUES (landmarks) of this DocumentType.
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public DataTable GetLandmarkDataTable()
        {
            // Columns are added in the same order as the ItemArray values below, because ItemArray
            // assigns values by position.
            DataTable dataTable = new DataTable("ReconciliationLandmarkDataTable");
            DataColumn keyColumn = dataTable.Columns.Add("Key", typeof(string));
            dataTable.Columns.Add("Value", typeof(string));
            dataTable.Columns.Add("OutputValue", typeof(string));
            dataTable.Columns.Add("PageNumber", typeof(Int32));
            dataTable.Columns.Add("Left", typeof(float));
            dataTable.Columns.Add("Right", typeof(float));
            dataTable.Columns.Add("Top", typeof(float));
            dataTable.Columns.Add("Bottom", typeof(float));
            dataTable.Columns.Add("SearchX", typeof(float));
            dataTable.Columns.Add("SearchWidth", typeof(float));
            dataTable.Columns.Add("SearchY", typeof(float));
            dataTable.Columns.Add("SearchHeight", typeof(float));
            dataTable.Columns.Add("ValueAlignment", typeof(LandmarkValueAlignment));
            dataTable.Columns.Add("IsModified", typeof(bool));
            // Key holds the landmark's Site name and is the primary key, so two landmarks with the
            // same site name make Rows.Add throw a ConstraintException.
            dataTable.PrimaryKey = new DataColumn[] { keyColumn };

            foreach (DocumentTypeValue landmark in AllValuesList)
            {
                // Table landmarks are left out; every other Landmark gives exactly one row.
                if (landmark is Landmark && !(landmark is TableLandmark))
                {
                    DataRow row = dataTable.NewRow();
                    row.ItemArray = new object[]
                        {
                            ((Landmark)landmark).Site.Name,
                            ((Landmark)landmark).Value,
                            string.Empty, // we don't do this at the connector level
                            ((Landmark)landmark).PageNumber,
                            ((Landmark)landmark).Left,
                            ((Landmark)landmark).Right,
                            ((Landmark)landmark).Top,
                            ((Landmark)landmark).Bottom,
                            ((Landmark)landmark).SearchX,
                            ((Landmark)landmark).SearchWidth,
                            ((Landmark)landmark).SearchY,
                            ((Landmark)landmark).SearchHeight,
                            ((Landmark)landmark).ValueAlignment,
                            false, // no changes at this time
                        };
                    dataTable.Rows.Add(row);
                }
            }

            // The table is built fresh on each call, so edits made to it do not flow back into the
            // landmarks.
            return dataTable;
        }

        internal void OnOpened()
        {
            string methodName = "DocumentType.OnOpened";

            // IsCreated is set before DocumentOpened fires, so handlers already see the document
            // as open.
            IsCreated = true;

            // let our subscribers know
            if (DocumentOpened != null)
                DocumentOpened(this, new EventArgs());

            Diagnostic.TraceVerbose(TraceCategory.PDF,
                ClassName + "." + methodName + ": The Pdf document has been opened.");
        }

        internal void OnClosed()
        {
            string methodName = "DocumentType.OnClosed";

            // IsCreated and every ModifiedValue are cleared before DocumentClosed fires, so
            // handlers see the values already reset.
            IsCreated = false;

            // reset the modified value
            foreach (DocumentTypeValue dtValue in AllValuesList)
                dtValue.ModifiedValue = null;

            // let our subscribers know
            if (DocumentClosed != null)
                DocumentClosed(this, new EventArgs());

            Diagnostic.TraceVerbose(TraceCategory.PDF,
                ClassName + "." + methodName + ": The Pdf Document Type has been closed.");
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Licensing failures are traced and rethrown to the caller; any other failure is published
        /// and reported as InvalidOrMissing instead of propagating.
        /// </summary>
        private AbbyyOpticalMarkState TryGetOmrValue(OmrLandmark omrLandmark, bool useTimeOut, int miliseconds)
        {
            try
            {
                return GetOmrValue(omrLandmark, useTimeOut, miliseconds);
            }
            catch (AbbyyLicensingException ex)
            {
                // publish the exception
                Diagnostic.PublishException(ex);

                // error out
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ex.SpecificMessage);
                // A bare throw keeps the original stack trace of the licensing exception.
                throw;
            }
            catch (Exception ex)
            {
                // we failed to recognize because something went wrong, don't
                // allow the exception to propogate unless it was a licensing exception

                //publish exception
                Diagnostic.PublishException(ex);

                // return "unable to read"
                return AbbyyOpticalMarkState.InvalidOrMissing;
            }
        }

        /// <summary>
        /// Recognition happens once for all OMR landmarks. On the first call the marks are
        /// collected, the pages holding them are extracted into one PDF and recognized together.
        /// Later calls only read the cached Result of the requested landmark.
        /// </summary>
        private AbbyyOpticalMarkState GetOmrValue(OmrLandmark omrLandmark, bool useTimeOut, int miliseconds)
        {
            // if recognized marks has not been set, recognize now
            if (this.mRecognizedMarks == null)
            {
                PdfConnector connector = Parent as PdfConnector;

                // Without a connector the cache stays null, so a later call attempts the whole
                // recognition again.
                if (connector == null)
                    return AbbyyOpticalMarkState.InvalidOrMissing;

                // Subscribing to FileNameChanged lets a new file discard the cached results; the
                // flag limits this to a single subscription.
                if (!this.mFileNameChangedSubscribed)
                {
                    connector.FileNameChanged += Connector_FileNameChanged;
                    this.mFileNameChangedSubscribed = true;
                }

                // determine which pages are being sent (no reason to send a page that cannot be a landmark)
                bool[] pageUsed = new bool[connector.Pages.Length];
                // Every page starts excluded; only pages holding a mark are switched on below.
                for (int i = 0; i < pageUsed.Length; i++)
                    pageUsed[i] = false;

                // Hash table of created marks keyed on page index
                this.mRecognizedMarks = new Dictionary<OmrLandmark, AbbyyOpticalMark>();
                Dictionary<int, List<AbbyyOpticalMark>> omrMarkDictionary = new Dictionary<int, List<AbbyyOpticalMark>>();
                foreach (DocumentTypeValue value in this.AllValuesList)
                {
                    OmrLandmark omrLandmarkTemp = value as OmrLandmark;

                    AbbyyOpticalMark originalMark = null;
                    string searchKey = null;
                    // A landmark takes part only when GetAbbyyOpticalMark produces a mark; other
                    // landmarks never enter the cache and are reported as InvalidOrMissing.
                    if (omrLandmarkTemp != null && omrLandmarkTemp.GetAbbyyOpticalMark(out originalMark, connector, false, out searchKey))
                    {
                        // ensure this page is inclusive in the final file
                        pageUsed[originalMark.PageIndex] = true;

                        // Add omr mark to the hash table
                        if (omrMarkDictionary.ContainsKey(originalMark.PageIndex))
                        {
                            omrMarkDictionary[originalMark.PageIndex].Add(originalMark);
                        }
                        else
                        {
                            var dictionaryValue = new List<AbbyyOpticalMark>();
                            dictionaryValue.Add(originalMark);
                            omrMarkDictionary[originalMark.PageIndex] = dictionaryValue;
                        }

                        // The cache holds the same mark objects that are renumbered and recognized
                        // below, so their Result is readable through it afterwards; the same
                        // landmark appearing twice in AllValuesList makes Add throw.
                        this.mRecognizedMarks.Add(omrLandmarkTemp, originalMark);
                    }
                }

                // Since we are only sending part of the doc to the Abyyy, the page indeces don't line up.
                // Hence, we are updating all the marks to reflect the index of the page how it exists in the temp file.
                List<AbbyyOpticalMark> markList = UpdateIndex(connector.Pages.Length, omrMarkDictionary);

                // extract the pages we need and create one file out of them
                using (MemoryStream stream = new MemoryStream())
                {
                    // The extracted document is saved into the memory stream, which goes to the
                    // recognizer together with the renumbered marks.
                    PdfSharp.Pdf.PdfDocument doc = connector.ExtractToSingleFile(pageUsed);
                    doc.Save(stream, false);

                    // The caller's timeout applies only through the overload that takes
                    // milliseconds, otherwise 300000 ms is used; a false result from the
                    // recognizer makes this call return InvalidOrMissing.
                    if (useTimeOut)
                    {
                        if (!AbbyyHelper.RecognizeOpticalMarks(stream, markList.ToArray(), miliseconds))
                            return AbbyyOpticalMarkState.InvalidOrMissing;
                    }
                    else
                    {
                        if (!AbbyyHelper.RecognizeOpticalMarks(stream, markList.ToArray(), 300000))
                            return AbbyyOpticalMarkState.InvalidOrMissing;
                    }
                }
            }

            // Gets the stored AbbyyOpticalMark from the hash table we created above and returns its result
            if (this.mRecognizedMarks.ContainsKey(omrLandmark))
                return this.mRecognizedMarks[omrLandmark].Result;
            else
                return AbbyyOpticalMarkState.InvalidOrMissing;
        }

        /// <summary>
        /// Renumbers marks to their position among the pages that have marks, walking pages in
        /// ascending order and changing the mark objects in place. Example: with pageCount 5 and
        /// marks on pages 1 and 3, the page 1 marks get index 0 and the page 3 marks get index 1,
        /// and the returned list holds the page 1 marks first.
        /// </summary>
        private List<AbbyyOpticalMark> UpdateIndex(int pageCount, Dictionary<int, List<AbbyyOpticalMark>> indexMap)
        {            
            List<AbbyyOpticalMark> markList = new List<AbbyyOpticalMark>();

            int index = 0;
            for (int i = 0; i < pageCount; i++)
            {
                if (indexMap.ContainsKey(i))
                {
                    foreach (AbbyyOpticalMark mark in indexMap[i])
                    {
                        mark.PageIndex = index;
                        markList.Add(mark);
                    }
                    // The index advances only for pages that contributed marks, so pages without
                    // marks leave no gap.
                    index++;
                }
            }

            return markList;
        }

        /// <summary>
        /// Derives the scale from the zoom identifier's current size in the opened PDF, measured
        /// against the stored reference size.
        /// </summary>
        private void CalculateScale()
        {
            PdfConnector connector = Parent as PdfConnector;
            if (connector == null)
            {
                // Falls back to a scale of 1 with mScaleCalculated false, so the next XScale or
                // YScale read tries again.
                this.mXScale = 1;
                this.mYScale = 1;
                this.mScaleCalculated = false;
                return;
            }

            // FileOpened clears mScaleCalculated so a newly opened file gets its own scale; the
            // handler is subscribed once per instance.
            if (!this.mFileOpenedSubscribed)
            {
                connector.FileOpened += Connector_FileOpened;
                this.mFileOpenedSubscribed = true;
            }

            TextIdentifier zoomIdentifier = ZoomTextIdentifier;
            if (zoomIdentifier == null)
            {
                this.mXScale = 1;
                this.mYScale = 1;
                this.mScaleCalculated = false;
                return;
            }

            IPdfItem pdfItem = zoomIdentifier.GetPdfItem(connector);
            // A zero reference width or height would divide by zero, so that case also falls back
            // to 1.
            if (pdfItem == null || this.ReferenceWidth == 0 || this.ReferenceHeight == 0)
            {
                this.mXScale = 1;
                this.mYScale = 1;
                this.mScaleCalculated = false;
                return;
            }

            // Example: an item spanning 120 units across against a ReferenceWidth of 100 gives
            // XScale 1.2; vertically Top minus Bottom is used, so 50 units against a
            // ReferenceHeight of 40 gives YScale 1.25.
            this.mXScale = (pdfItem.Right - pdfItem.Left) / this.ReferenceWidth;
            this.mYScale = (pdfItem.Top - pdfItem.Bottom) / this.ReferenceHeight;

            this.mScaleCalculated = true;
        }

        private void Connector_FileOpened(object sender, System.EventArgs e)
        {
            // Only marks the scale as stale; it is recomputed on the next XScale or YScale read.
            this.mScaleCalculated = false;
        }

        /// <summary>
        /// Setting the cache to null makes the next GetOmrValue call extract and recognize the
        /// marks again for the new file.
        /// </summary>
        private void Connector_FileNameChanged(object sender, EventArgs e)
        {
            // reset cached values (this will cause recalculation if needed)
            mRecognizedMarks = null;
        }
        #endregion

    }
}
