/*
 * Opens a PDF from a file path or a supplied stream and exposes its pages, text, counts and text
 * search to automation and the designer. Open reads the file into a MemoryStream and loads it into
 * two libraries: a Pdfium viewer document and a PdfSharp document. It then parses pages with
 * LoadPdf and keeps the result in a small queue of cache entries. Most getters call EnsureOpen
 * first, and reading IsOpen opens lazily through Open(true). Close disposes both documents,
 * auto-saves first unless read-only or in design mode, and resets the detected document types.
 * Save writes the PdfSharp document to OutputName, or to FileName when that is blank, and then
 * calls Reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Filters;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Security;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Pdf.PdfConnector;

/// <summary>
/// Automation connector to manipulate and retrieve data from PDFs.
/// </summary>
[DesignerCategory("Code")]
[Scope(ConnectableScope.Global, true)]
[ToolboxBitmap(typeof(PdfConnector), "PdfConnector.png")]
[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
[Designer("RaltaRix.Pdf.PdfConnector.Design.PdfConnectorDesigner, RaltaRix.Pdf.PdfConnector.Design")]
[Description("Provides access to PDF files.")]
public partial class PdfConnector : System.ComponentModel.Component, IPdfConnector, IPostInitialization
{
	#region Constants
	/// <summary>
	/// Defaults copied into LineThreshold, SegmentThreshold and WordThreshold by the constructor;
	/// the properties can then be changed per instance.
	/// </summary>
	internal const double LINE_THRESHOLD = 2;
	internal const double SEGMENT_THRESHOLD = 10;
	internal const double WORD_THRESHOLD = 2.2;
	/// <summary>
	/// Cap on the parsed-page cache queue: when Open enqueues an 11th entry, the count becomes 11,
	/// which exceeds 10, so the oldest entry is dequeued.
	/// </summary>
	private const int MAX_CACHED_PROCESSED_PDFS = 10;
	private const string CLASS_NAME = "PdfConnector";
	#endregion

	#region Fields
	/// <summary>
	/// Raw input path; the FileName getter passes it through SecurityUtils.GetSecureFileName on
	/// every read, while the setter compares and stores against this raw value.
	/// </summary>
	private ExpandableFilePath mFileName;
	private ExpandableFilePath mOutputName;
	/// <summary>
	/// Both documents are loaded from the same in-memory copy of the file in Open, and Close
	/// disposes both and sets them back to null.
	/// </summary>
	private PdfiumViewer.PdfDocument mViewerDoc;
	private PdfSharp.Pdf.PdfDocument mSharpDoc;
	/// <summary>
	/// Set only at the end of a successful Open, after mPages is loaded, and cleared only by Close,
	/// so a true value implies parsed pages exist.
	/// </summary>
	private bool mIsOpen;
	/// <summary>
	/// When true, Save strips the catalog's /Perms entry before writing.
	/// </summary>
	private bool mIsDirty;
	/// <summary>
	/// Set after a successful Save and reset by Close, so it only describes the currently open
	/// document.
	/// </summary>
	private bool mHasSaved;
	private PdfPage[] mPages;
	/// <summary>
	/// Returned by Text; Close sets it to null.
	/// </summary>
	private string mText;
	/// <summary>
	/// A supplied stream lets Open parse pages even before mInitializationComplete is set.
	/// </summary>
	private Stream mInputStream;
	/// <summary>
	/// Each entry stores the threshold settings and the rectangle flag in effect when it was
	/// created, plus the parsed pages.
	/// </summary>
	private readonly Queue<PdfCacheEntry> mProcessedPdfCache;
	/// <summary>
	/// While true, Open does not raise FileOpened.
	/// </summary>
	private bool mDetectingDocumentTypes;
	private bool mReadOnly;
	/// <summary>
	/// Ored into ReadOnly, so the public setter cannot switch it off.
	/// </summary>
	private bool mForceReadOnly;
	private PdfLoadedDocument mSfDoc;
	private MemoryStream mSfStream;
	/// <summary>
	/// Gates page parsing in Open: until it is true, a file-name-only connector loads its documents
	/// but does not become open.
	/// </summary>
	private bool mInitializationComplete;
	#endregion

	#region public Events
	/// <summary>
	/// Fired when the the pdf file is opened.
	/// </summary>
	[Description("Fired when the the pdf file is opened.")]
	public event EventHandler FileOpened;
	/// <summary>
	/// Fired when the pdf file is saved.
	/// </summary>
	[Description("Fired when the pdf file is saved.")]
	public event EventHandler OutputSaved;
	#endregion

	#region internal Events
	/// <summary>
	/// Fired when the FileName property is changed.
	/// </summary>
	/// <seealso cref="PdfConnector.FileName"/>
	internal event EventHandler FileNameChanged;
	#endregion

	#region Constructors
	/// <summary>
	/// Explicit default constructor.
	/// </summary>
	public PdfConnector()
		: this(null) { }

	/// <summary>
	/// Explicit constructor that allows you to supply a <see cref="Stream"/> for a PDF file instead of a filename.
	/// </summary>
	public PdfConnector(Stream inputStream)
	{
		// Both paths start empty so the null and blank checks in the FileName and OutputName
		// setters and in Save have a value to test.
		mFileName = new ExpandableFilePath(string.Empty);
		mOutputName = new ExpandableFilePath(string.Empty);
		mViewerDoc = null;
		mSharpDoc = null;
		mIsOpen = false;
		mHasSaved = false;
		mIsDirty = false;
		mReadOnly = false;
		mForceReadOnly = false;
		mPages = null;
		mText = string.Empty;
		DocumentTypeList = new List<DocumentType>();
		// The initial capacity matches the cap, because Open trims the queue back to
		// MAX_CACHED_PROCESSED_PDFS after each enqueue.
		mProcessedPdfCache = new Queue<PdfCacheEntry>(MAX_CACHED_PROCESSED_PDFS);
		mInitializationComplete = false;

		LineThreshold = LINE_THRESHOLD;
		SegmentThreshold = SEGMENT_THRESHOLD;
		WordThreshold = WORD_THRESHOLD;
		IncludeRectangles = false;
		AutoSaveEnabled = true;
		// An empty array, not null, so DetectedDocumentType returns null before any detection has
		// run.
		DetectedDocumentTypes = new DocumentType[0];

		// Only stored here; the file is not opened until Open runs.
		mInputStream = inputStream;
	}
	#endregion


	#region Component methods
	/// <summary>
	/// Releases the unmanaged resources used by a <see cref="T:System.ComponentModel.Component"/> and optionally releases the managed resources.
	/// </summary>
	/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
	protected override void Dispose(bool disposing)
	{
		// Close runs before the document types are disposed, so any auto-save happens while the
		// PDF state is still intact.
		if (disposing)
		{
			Close();
			if (DocumentTypeList != null)
			{
				RaltaRix.OCR.AbbyyHelper.DisposeEngineThread();
				// Changes made while disposing document types are hidden from the undo monitor;
				// the finally block ends the ignore even if a Dispose throws.
				RaltaRix.Design.UndoMonitor.BeginIgnoreChanges();
				try
				{
					foreach (DocumentType dt in DocumentTypeList)
						dt?.Dispose();
				}
				finally
				{
					RaltaRix.Design.UndoMonitor.EndIgnoreChanges();
				}
			}
		}
		base.Dispose(disposing);
	}
	#endregion

	#region public properties
	/// <summary>
	/// Default color for redaction rectangle.
	/// </summary>
	[Description("Default color for redaction rectangle.")]
	[Browsable(true)]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public Color RedactionColor
	{
		get;
		set;
	} = Color.Black;

	/// <summary>
	/// True if should not be able to modify or save the opened PDF.
	/// </summary>
	[Description("True if should not be able to modify or save the opened PDF.")]
	[Browsable(true)]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool ReadOnly
	{
		// Setting this to false still leaves the connector read-only while mForceReadOnly is set.
		get => mReadOnly || mForceReadOnly;
		set => mReadOnly = value;
	}

	/// <summary>
	/// True if should not be able to modify or save the opened PDF due to some condition we detected.
	/// </summary>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	public bool ForceReadOnly => mForceReadOnly;

	/// <summary>
	/// The document types contained by this PDF.
	/// </summary>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	[ControlList(true)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	public List<DocumentType> DocumentTypeList
	{
		get;
	}

	/// <summary>
	/// The document types detected for this PDF.
	/// </summary>
	/// <remarks>
	/// Should only contain one document type, unless there are multiple document types with the same landmarks,
	/// and the first document type does not contain all the landmarks of the second.
	/// </remarks>
	[Browsable(false)]
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public DocumentType[] DetectedDocumentTypes
	{
		get;
		private set;
	}

	/// <summary>
	/// The detected document type to use (only the first detected document type).
	/// </summary>
	/// <seealso cref="PdfConnector.DetectedDocumentTypeName"/>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public DocumentType DetectedDocumentType
	{
		get
		{
			EnsureOpen();

			// Only the first detected type is exposed; a null or empty array gives null.
			if (DetectedDocumentTypes == null || DetectedDocumentTypes.Length == 0)
				return null;

			return DetectedDocumentTypes[0];
		}
	}

	/// <summary>
	/// The name of the detected document type to use (only the first detected document type).
	/// </summary>
	/// <seealso cref="PdfConnector.DetectedDocumentType"/>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public string DetectedDocumentTypeName => DetectedDocumentType?.Site?.Name;

	/// <summary>
	/// Input PDF file name.
	/// </summary>
	[Description("Input PDF file name.")]
	[DefaultValue(typeof(ExpandableFilePath), "")]
	[MergableProperty(false)]
	[Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(System.Drawing.Design.UITypeEditor))]
	[FileNameDialog("PDF files (*.pdf)|*.pdf|All files (*.*)|*.*")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public ExpandableFilePath FileName
	{
		get
		{
			// Every read returns a new wrapper built from GetSecureFileName, not the stored
			// mFileName instance.
			return (ExpandableFilePath)SecurityUtils.GetSecureFileName((string)mFileName, true);
		}
		set
		{
			ExpandableFilePath oldFileName = (ExpandableFilePath)mFileName;
			// Null and blank names are handled the same way: the name becomes Empty and the change
			// is raised. If a file was open, it is closed and FileOpened fires, so listeners see
			// the cleared state.
			if (value == null)
			{
				mFileName = ExpandableFilePath.Empty;
				OnFileNameChanged(oldFileName, mFileName);
				if (mIsOpen)
				{
					Close();
					OnFileOpened();
				}
				return;
			}
			// Comparing a new wrapper against mFileName lets an unchanged path return early
			// without closing the document.
			ExpandableFilePath newFileName = new ExpandableFilePath((string)value);

			if (string.IsNullOrWhiteSpace((string)newFileName))
			{
				mFileName = ExpandableFilePath.Empty;
				OnFileNameChanged(oldFileName, mFileName);
				if (mIsOpen)
				{
					Close();
					OnFileOpened();
				}
				return;
			}
			// Optimization: Do nothing when no change.
			if (newFileName == mFileName)
				return;
			// Close the current file (if any) before loading a new one.
			Close();
			// Start using this new file name later on.
			mFileName = newFileName;
			// Clear our cache of previously opened PDF's.
			mProcessedPdfCache.Clear();
			// Try to load a new one save its latent name.
			if (string.IsNullOrWhiteSpace((string)mFileName) == false)
			{
				// In the designer the folder type of the path is recorded. At run time OutputName
				// is cleared so a later Save falls back to the new input file.
				if (Site?.DesignMode == true)
					mFileName.Folder = ExpandableFilePath.GetFolderType(mFileName.FilePath);
				else
					OutputName = (ExpandableFilePath)string.Empty;
				// Reading IsOpen calls Open(true), which loads and parses the new file at once;
				// the result is discarded.
				bool _ = IsOpen;
			}
			// Raised after the open attempt, with the old name captured before any change.
			OnFileNameChanged(oldFileName, mFileName);
		}
	}

	/// <summary>
	/// Output PDF file name.
	/// </summary>
	[Description("Output PDF file name.")]
	[DefaultValue(typeof(ExpandableFilePath), "")]
	[MergableProperty(false)]
	[Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(System.Drawing.Design.UITypeEditor))]
	[FileNameDialog("PDF Files (*.pdf)|*.pdf")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public ExpandableFilePath OutputName
	{
		get => mOutputName;
		set
		{
			// Null resets to Empty without the equality check; blank strings go through the normal
			// path below.
			if (value == null)
			{
				mOutputName = ExpandableFilePath.Empty;
				return;
			}
			ExpandableFilePath newFileName = new ExpandableFilePath((string)value);
			// Optimization: Do nothing when no change.
			if (newFileName == mOutputName)
				return;
			mOutputName = newFileName;
			// The folder type is recorded only in design mode and only for a non-blank path.
			if (!string.IsNullOrWhiteSpace((string)mOutputName) && Site?.DesignMode == true)
				mOutputName.Folder = ExpandableFilePath.GetFolderType(mOutputName.FilePath);
		}
	}

	/// <summary>
	/// Refresh the internal cached version of the opened PDF to reflect any changes that have been made external to it.
	/// </summary>
	/// <remarks>
	/// This also clears the <see cref="PdfConnector.DetectedDocumentTypes"/> property, but leaves <see cref="PdfConnector.DocumentTypeList"/> alone.
	/// </remarks>
	/// <param name="considerCache">True to check the opened file against a cache of previously loaded opened documents,
	/// as opposed to always regenerating the cached version.</param>
	/// <returns>true if successful.</returns>
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	public bool Refresh(bool considerCache)
	{
		// With considerCache, the pages of the first entry whose IsMatch accepts this connector
		// are reused without parsing. Otherwise LoadPdf parses again. Either way the result is
		// true.
		if (considerCache)
		{
			foreach (PdfCacheEntry cachedEntry in mProcessedPdfCache)
			{
				if (cachedEntry.IsMatch(this))
				{
					mPages = cachedEntry.PdfPages;
					return true;
				}
			}
		}
		mPages = LoadPdf();
		return true;
	}

	/// <summary>
	/// Return true if the PDF was opened successfully.
	/// </summary>
	[Description("Return true if the PDF was opened successfully.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public bool IsOpen => Open(true);

	/// <summary>
	/// Does the PDF have Acro Form fields?
	/// </summary>
	[Description("Does the PDF have Acro Form fields?")]
	[ReadOnly(true)]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public bool HasFormFields
	{
		get;
		private set;
	}

	/// <summary>
	/// Is the PDF an XFA format file?
	/// </summary>
	[Description("Is the PDF an XFA format file?")]
	[ReadOnly(true)]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public bool IsDocXfaFormat
	{
		// Set by Open after scanning the AcroForm dictionary keys for /XFA.
		get;
		private set;
	}

	/// <summary>
	/// Has the PDF file been saved?
	/// </summary>
	[Description("Has the PDF file been saved?")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public bool HasSaved => mHasSaved;

	/// <summary>
	/// Pages int the PDF.
	/// </summary>
	[Description("Pages int the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public PdfPage[] Pages
	{
		get
		{
			EnsureOpen();

			return mPages;
		}
	}

	/// <summary>
	/// Number of pages in the PDF.
	/// </summary>
	[Description("Number of pages in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int PageCount
	{
		get
		{
			EnsureOpen();

			// Counted from the PdfSharp document rather than from the parsed mPages array.
			return mSharpDoc.Pages.Count;
		}
	}

	/// <summary>
	/// Number of images in the PDF.
	/// </summary>
	[Description("Number of images in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int ImageCount
	{
		get
		{
			EnsureOpen();

			int imageCount = 0;
			// Each per-page sum walks mPages, which Open fills before it sets mIsOpen.
			foreach (PdfPage page in mPages)
				imageCount += page.Images.Count;
			return imageCount;
		}
	}

	/// <summary>
	/// Number of annotations in the PDF.
	/// </summary>
	[Description("Number of annotations in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int AnnotationCount
	{
		get
		{
			EnsureOpen();

			int annotationCount = 0;
			foreach (PdfPage page in mPages)
				annotationCount += page.Annotations.Count;
			return annotationCount;
		}
	}

	/// <summary>
	/// Number of tables in the PDF.
	/// </summary>
	[Description("Number of tables in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int TableCount
	{
		get
		{
			EnsureOpen();

			int tableCount = 0;
			// Only DrawnTables are counted on each page.
			foreach (PdfPage page in mPages)
				tableCount += page.DrawnTables.Count;
			return tableCount;
		}
	}

	/// <summary>
	/// Number of words in the PDF.
	/// </summary>
	[Description("Number of words in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int WordCount
	{
		get
		{
			EnsureOpen();

			int wordCount = 0;
			foreach (PdfPage page in mPages)
				wordCount += page.WordCount;
			return wordCount;
		}
	}

	/// <summary>
	/// Number of segments in the PDF.
	/// </summary>
	[Description("Number of segments in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int SegmentCount
	{
		get
		{
			EnsureOpen();

			int segmentCount = 0;
			foreach (PdfPage page in mPages)
				segmentCount += page.SegmentCount;
			return segmentCount;
		}
	}

	/// <summary>
	/// Number of lines in the PDF.
	/// </summary>
	[Description("Number of lines in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public int LineCount
	{
		get
		{
			EnsureOpen();

			int lineCount = 0;
			foreach (PdfPage page in mPages)
				lineCount += page.LineCount;
			return lineCount;
		}
	}

	/// <summary>
	/// All the text in the PDF.
	/// </summary>
	[Description("All the text in the PDF.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(false)]
	public string Text
	{
		get
		{
			EnsureOpen();

			return mText;
		}
	}

	/// <summary>
	/// Threshold to determine a new line.
	/// </summary>
	[Description("Threshold to determine a new line.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public double LineThreshold
	{
		// The current threshold values and IncludeRectangles are stored in each new cache entry
		// that Open creates.
		get;
		set;
	}

	/// <summary>
	/// Threshold to determine a new segment.
	/// </summary>
	[Description("Threshold to determine a new segment.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public double SegmentThreshold
	{
		get;
		set;
	}

	/// <summary>
	/// Threshold to determine a new word.
	/// </summary>
	[Description("Threshold to determine a new word.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public double WordThreshold
	{
		get;
		set;
	}

	/// <summary>
	/// Include rectangles in recognizing tables.
	/// </summary>
	[Description("Include rectangles in recognizing tables.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool IncludeRectangles
	{
		get;
		set;
	}

	/// <summary>
	/// True if changes to a Pdf should automatically save when Pdf is closed.
	/// </summary>
	[Description("True if changes to a Pdf should automatically save when Pdf is closed.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(true)]
	public bool AutoSaveEnabled
	{
		get;
		set;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Internal visibility method. For internal use only.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	public void ValidateCanModify(object sender)
	{
		// Only a DocumentTypeValue sender triggers the exception; any other sender returns
		// silently even when read-only.
		if (!ReadOnly)
			return;
		if (sender is DocumentTypeValue dtv)
			throw new ReadOnlyPdfModificationException(dtv);
	}

	/// <summary>
	/// Opens the PDF document specified by the filename and parses it. If the document is already open, it will be closed and opened again.
	/// </summary>
	[Description("Opens the PDF document specified by the filename and parses it. If the document is already open, it will be closed and opened again.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	[Browsable(true)]
	public bool Open()
	{
		// Closing first forces a full reload and parse, and that Close may auto-save pending
		// changes.
		Close();
		return Open(true);
	}

	/// <summary>
	/// Internal method for opening a PDF.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	public bool Open(bool detectDocumentTypes)
	{
		// An already open document is returned as is, without reloading or re-detecting types.
		if (mIsOpen)
			return true;
		if (!GetValidFilename(out string fileName))
			return false;
		try
		{
			// The same MemoryStream feeds both libraries.
			MemoryStream fileContents = GetPdfStream(fileName);
			mViewerDoc = PdfiumViewer.PdfDocument.Load(fileContents);
			mSharpDoc = OpenSharpDoc(fileContents);
			// Determine some logistics about our PDF.
			IsDocXfaFormat = false;
			if (GetAcroForm() is PdfAcroForm acroForm)
			{
				foreach (PdfName name in acroForm.Elements.KeyNames)
				{
					if (name.Value == "/XFA")
					{
						IsDocXfaFormat = true;
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// The failure is traced and published. The designer gets an exception that carries the
			// message; at run time the method returns false.
			Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to open PDF file " + fileName + ".");
			Diagnostic.PublishException(ex, null);
			if (Site?.DesignMode == true)
				throw new Exception("Unable to open the file you requested.\n\nMessage: " + ex.Message, ex);
			return false;
		}
		// Both libraries must have produced a document; otherwise the connector stays closed.
		if (mViewerDoc == null || mSharpDoc == null)
			return false;
		// Pages are parsed only after initialization or when a stream was supplied. Otherwise both
		// documents stay loaded, mIsOpen stays false, and false is returned.
		if (mInitializationComplete || mInputStream != null)
		{
			// Pages are always parsed here. A matching cache entry only has its pages replaced; it
			// is not used to skip the parse.
			mPages = LoadPdf();
			mIsOpen = true;
			// Look for this file in our cache.
			bool gotFromCache = false;
			foreach (PdfCacheEntry cachedEntry in mProcessedPdfCache)
			{
				if (cachedEntry.IsMatch(this))
				{
					gotFromCache = true;
					cachedEntry.PdfPages = mPages;
					break;
				}
			}
			if (!gotFromCache)
			{
				// A new entry snapshots the current thresholds and the rectangle flag, and the
				// oldest entry is evicted once the queue holds more than the cap.
				mProcessedPdfCache.Enqueue(new PdfCacheEntry(LineThreshold, SegmentThreshold, WordThreshold, IncludeRectangles, mPages));
				if (mProcessedPdfCache.Count > MAX_CACHED_PROCESSED_PDFS)
					mProcessedPdfCache.Dequeue();
			}
			// Update doc types.
			if (detectDocumentTypes)
				DetermineDetectedDocumentTypes();
			// Fire events.
			if (!mDetectingDocumentTypes)
				OnFileOpened();
		}
		return mIsOpen;
	}

	/// <summary>
	/// Internal method to add a DocumentType to this PdfConnector.
	/// </summary>
	[MemberVisibility(MemberVisibilityLevel.Internal)]
	[Browsable(false)]
	public void AddDocumentType(DocumentType documentType)
	{
		// Document types without a site are ignored, and one already in the list is not added
		// again.
		if (documentType.Site is null)
			return;
		if (!DocumentTypeList.Contains(documentType))
			DocumentTypeList.Add(documentType);
	}

	/// <summary>
	/// Close the input PDF file.
	/// </summary>
	[Description("Close the input PDF file.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool Close() => Close(false);

	/// <summary>
	/// Close the input PDF file.
	/// </summary>
	/// <param name="clearCache">Clear any cached data.</param>
	[Description("Close the input PDF file. Optionally clear a cache that helps with processing previously opened PDF's.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool Close(bool clearCache)
	{
		// Returns false, and does nothing, unless Open completed and set mIsOpen.
		if (!mIsOpen)
			return false;

		// The viewer document is disposed before saving, because Save writes only the PdfSharp
		// document.
		if (mViewerDoc != null)
		{
			mViewerDoc.Dispose();
			mViewerDoc = null;
		}

		// Auto-save runs only outside design mode and only when not read-only. Save's IsOpen check
		// passes because mIsOpen is still true at this point.
		if (AutoSaveEnabled && !ReadOnly)
		{
			if (Site == null || !Site.DesignMode)
				Save();
		}

		// The PdfSharp document is disposed only after the save attempt, which still needed it.
		if (mSharpDoc != null)
		{
			mSharpDoc.Dispose();
			mSharpDoc = null;
		}

		// Each detected type is notified of the close, then the array is reset to empty rather
		// than null.
		if (DetectedDocumentTypes != null)
		{
			foreach (DocumentType dt in DetectedDocumentTypes)
				dt.OnClosed();
			DetectedDocumentTypes = new DocumentType[0];
		}

		mPages = null;
		mText = null;
		// Without clearCache the parsed-page cache survives, so a reopen can still match earlier
		// entries.
		if (clearCache)
			mProcessedPdfCache.Clear();

		mIsOpen = false;
		mHasSaved = false;
		return true;
	}

	/// <summary>
	/// Save the output PDF file and close it.
	/// </summary>
	[Description("Save the output PDF file and close it.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool Save()
	{
		// Reading IsOpen opens the file if it is not already open, so Save can be called on a
		// closed connector.
		if (!IsOpen)
			return false;

		if (ReadOnly)
		{
			Diagnostic.TraceError(TraceCategory.PDF, this, "Attempt to save read only PDF ignored.");
			return false;
		}

		// OutputName wins and FileName is the fallback; when both are blank nothing is written and
		// false is returned.
		string fileName = (string)mOutputName;
		if (string.IsNullOrWhiteSpace(fileName))
			fileName = (string)mFileName;
		if (string.IsNullOrWhiteSpace(fileName))
			return false;

		// Remove the permissions entry if this file was modified.
		if (mIsDirty && mSharpDoc.Internals.Catalog.Elements.ContainsKey("/Perms"))
			mSharpDoc.Internals.Catalog.Elements.Remove("/Perms");

		try
		{
			// Reload runs only after the file has been written. An exception from either call is
			// traced and returns false, leaving mHasSaved unchanged and OutputSaved not raised.
			mSharpDoc.Save(fileName);
			Reload();
		}
		catch (Exception ex)
		{
			Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to save PDF file " + fileName + ".");
			Diagnostic.PublishException(ex, null);
			return false;
		}

		mHasSaved = true;
		OnOutputSaved();
		return true;
	}

	/// <summary>
	/// Reconcile DocumentType landmark values.
	/// </summary>
	[Description("Reconcile DocumentType landmark values.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool Reconcile(out DataTable reconciledTable)
	{
		EnsureOpen();

		// Shows the reconcile UI for this connector; a null table is treated as no result.
		reconciledTable = UI.ReconcilePdf.Show(this);

		return reconciledTable != null;
	}

	/// <summary>
	/// Reconcile DocumentType landmark values with optional zoom factor (double) when opening and closing PDF viewer.
	/// </summary>
	[Description("Reconcile DocumentType landmark values with optional zoom factor (double) when opening and closing PDF viewer.")]
	[MemberVisibility(MemberVisibilityLevel.Recorder)]
	public bool Reconcile(double zoomFactorIn, out DataTable reconciledTable, out double zoomFactorOut)
	{
		// A zero zoom factor is accepted; only negative values are rejected.
		if (zoomFactorIn < 0)
			throw new ArgumentOutOfRangeException(nameof(zoomFactorIn), zoomFactorIn, "Value cannot be negative.");

		EnsureOpen();

		reconciledTable = UI.ReconcilePdf.Show(this, zoomFactorIn, out zoomFactorOut);

		return reconciledTable != null;
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, out int pageNumber)
	{
		EnsureOpen();

		// Searches every page, 1 through mPages.Length inclusive.
		return FindPage(searchFor, 1, mPages.Length, out pageNumber);
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <param name="startPage">The page number where the search should begin (first page is one, not zero).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, int startPage, out int pageNumber)
	{
		EnsureOpen();

		return FindPage(searchFor, startPage, mPages.Length, out pageNumber);
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <param name="startPage">The page number where the search should begin (first page is one, not zero).</param>
	/// <param name="endPage">The page number where the search should end (last page is the count of pages in the PDF, not zero).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, int startPage, int endPage, out int pageNumber)
	{
		EnsureOpen();

		// Zero is the not-found value left in pageNumber.
		pageNumber = 0;

		// Page numbers are 1-based and inclusive. For example, startPage 2 and endPage 3 on a
		// five-page PDF scan array indexes 1 and 2.
		if (startPage < 1)
			throw new ArgumentException("Start page must be at least 1.", nameof(startPage));
		if (endPage > mPages.Length)
			throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", nameof(endPage));
		if (startPage > endPage)
			throw new ArgumentException("Start page cannot be greater than end page.", nameof(startPage));

		// Range checks run first, so bad bounds throw even when searchFor is empty.
		if (string.IsNullOrEmpty(searchFor))
			return false;

		for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
		{
			PdfPage page = mPages[pageIndex];
			// A non-negative FindString result counts as a hit, and the page's own PageNumber is
			// returned, not the loop index plus one.
			if (FindString(page.Text, searchFor) >= 0)
			{
				pageNumber = page.PageNumber;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, PdfLine searchAfter, out int pageNumber)
	{
		// This overload, like the PdfSegment and PdfWord ones, does not call EnsureOpen itself.
		if (searchAfter == null)
			throw new ArgumentNullException(nameof(searchAfter));

		pageNumber = 0;

		if (string.IsNullOrEmpty(searchFor))
			return false;

		// Every matching line is collected first; the first one, in the order FindLines returns
		// them, that IsAfter accepts gives the page.
		FindLines(searchFor, out PdfLine[] foundLines);
		foreach (PdfLine lineFound in foundLines)
			if (IsAfter(lineFound, searchAfter))
			{
				pageNumber = lineFound.PageNumber;
				return true;
			}

		return false;
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, PdfSegment searchAfter, out int pageNumber)
	{
		if (searchAfter == null)
			throw new ArgumentNullException(nameof(searchAfter));

		pageNumber = 0;

		if (string.IsNullOrEmpty(searchFor))
			return false;

		// Same approach as the line overload, but with segments and their order from FindSegments.
		FindSegments(searchFor, out PdfSegment[] foundSegments);
		foreach (PdfSegment segmentFound in foundSegments)
			if (IsAfter(segmentFound, searchAfter))
			{
				pageNumber = segmentFound.PageNumber;
				return true;
			}

		return false;
	}

	/// <summary>
	/// Search for text and return the page number where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumber">The page number where the text was found (or 0).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page number where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPage(string searchFor, PdfWord searchAfter, out int pageNumber)
	{
		if (searchAfter == null)
			throw new ArgumentNullException(nameof(searchAfter));

		pageNumber = 0;

		if (string.IsNullOrEmpty(searchFor))
			return false;

		// Same approach with words, taking the first match in FindWords order that lies after
		// searchAfter.
		FindWords(searchFor, out PdfWord[] foundWords);
		foreach (PdfWord wordFound in foundWords)
			if (IsAfter(wordFound, searchAfter))
			{
				pageNumber = wordFound.PageNumber;
				return true;
			}

		return false;
	}

	/// <summary>
	/// Search for text and return the page numbers for all pages where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumbers">The page numbers where the text was found (empty array if not found).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page numbers for all pages where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPages(string searchFor, out int[] pageNumbers)
	{
		EnsureOpen();

		// The range runs from page 1 to the last page.
		return FindPages(searchFor, 1, mPages.Length, out pageNumbers);
	}

	/// <summary>
	/// Search for text and return the page numbers for all pages where found.
	/// </summary>
	/// <param name="searchFor">The text to search for.</param>
	/// <param name="pageNumbers">The page numbers where the text was found (empty array if not found).</param>
	/// <returns>True if the text was found.</returns>
	[Description("Search for text and return the page numbers for all pages where found.")]
	[MemberVisibility(MemberVisibilityLevel.Working)]
	public bool FindPages(string searchFor, int startPage, out int[] pageNumbers)
	{
		EnsureOpen();

		// The range runs from startPage to the last page; startPage is checked by the range
		// overload.
		return FindPages(searchFor, startPage, mPages.Length, out pageNumbers);
	}
	#endregion
}
