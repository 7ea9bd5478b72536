/*
 * Exposes OCR as a designer component with three kinds of output: a PDF file, XML as a file or a
 * string, and plain text. Each public family is a chain of overloads that fill in defaults (no
 * image OCR, normal background and resolution, default dictionary, English, no MICR) and end in
 * one full overload, which checks arguments, builds an AbbyyEngineParameters and traces the call.
 * Every path goes through GetAbbyyExportParams, which reads the input into a MemoryStream,
 * rendering Word files to PDF with GemBox first, and then hands that stream and its PDF flag to
 * AbbyyHelper. Licensing exceptions always propagate to the caller; any other failure is published
 * and turned into false or an empty string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using GemBox.Document;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.OCR;
using RaltaRix.TypeManagement;

namespace RaltaRix.DocumentOcr
{
    /// <summary>
    /// Derives from Component so it can sit on a design surface; the Require filter lists it in the
    /// toolbox only for designers that carry the matching filter string.
    /// </summary>
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [ToolboxBitmap(typeof (DocumentOcr), "DocumentOcr.bmp")]
    [Scope(ConnectableScope.Local)]
    [Description("Provides access to OCR for use with documents.")]
    [DesignerCategory("Code")]
    public class DocumentOcr : Component
    {
        /// <summary>
        /// Prefix for the METHODNAME constants, so each trace line names the class and the method
        /// that wrote it.
        /// </summary>
        private const string CLASS_NAME = "DocumentOcr";

        #region PDF

        /// <summary>
        /// Extracts text from image or document and exports a document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Description("Extracts text from image or document and exports a document with the extracted text.")]
        public bool ProcessToPdf(string inputFile, string outputFile, bool exportWithoutImages)
        {
            // Basic overload: only the paths and the image flag come from the caller; every other
            // engine setting takes the default listed in this call.
            return ProcessToPdf(inputFile, outputFile, exportWithoutImages, false, false, false,
                AbbyyEngineParameters.DictionaryTypes.Default, AbbyyHelper.ScanLanguage.English, false);
        }

        /// <summary>
        /// Extracts text from image or document and exports a document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports a document with the extracted text.")]
        public bool ProcessToPdf(string inputFile, string outputFile, bool exportWithoutImages
            , bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText
            , AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage)
        {
            // Forwards with scanMicr set to false, keeping the older signature working.
            return ProcessToPdf(inputFile, outputFile, exportWithoutImages, ocrImagesAndText, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, false);            
        }

        /// <summary>
        /// Extracts text from image or document and exports a document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports a document with the extracted text.")]
        public bool ProcessToPdf(string inputFile, string outputFile, bool exportWithoutImages
            , bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText
            , AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            const string METHODNAME = CLASS_NAME + ".ProcessToPdf";
            // Whitespace-only paths are rejected too, and still as ArgumentNullException rather
            // than ArgumentException.
            if (string.IsNullOrWhiteSpace(inputFile))
                throw new ArgumentNullException("inputFile");
            if (string.IsNullOrWhiteSpace(outputFile))
                throw new ArgumentNullException("outputFile");

            // Built before any file is touched. The enum name is turned into the engine's language
            // string by replacing "_And_" with "+", so a member named X_And_Y becomes "X+Y" and a
            // single-language name passes through unchanged.
            var engineParameters = new AbbyyEngineParameters
            {
                IsLightTextOnDarkBackground = coloredBackground,
                IsLowQualityImage = lowResolutionText,
                PrimaryDictionaryType = ocrDictionaryType,
                ScanLanguage = scanLanguage.ToString().Replace("_And_", "+"),
                ScanMicr = scanMicr

            };

            Diagnostic.TraceInfo(TraceCategory.OCR, this, $"{METHODNAME} : Converting {inputFile} to {outputFile}.");
            // Declared outside the try so the finally block can dispose it; it is still null if
            // ExportToPdf fails before assigning its out value.
            MemoryStream documentStream = null;
            
            try
            {
                // False means a non-licensing failure that ExportToPdf has already published;
                // returning here means the output file is never created or overwritten.
                if (! ExportToPdf(inputFile, ocrImagesAndText, exportWithoutImages, out documentStream, engineParameters))
                {
                    return false;
                }

                // File.Create truncates an existing file, so a previous output at this path is
                // replaced only after the export has succeeded.
                using (var fs = File.Create(outputFile))
                {
                    // CopyTo copies from the current position, so rewinding makes sure the whole
                    // export is written wherever the helper left the stream.
                    documentStream.Position = 0;
                    documentStream.CopyTo(fs);
                }
                return true;
            }
            finally
            {
                // Runs on success, on a false return and on a rethrown licensing exception alike;
                // the null-conditional covers the case where no stream was produced.
                documentStream?.Dispose();
                documentStream = null;
            }
        }       

        #endregion

        #region XML

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public bool ProcessToXml(string inputFile, string outputFile, string configXml)
        {
            // Basic overload: the caller supplies only the paths and the export configuration, for
            // example a string built by GetProcessToXmlConfig.
            return ProcessToXml( inputFile, outputFile, false, configXml, false, false,
                AbbyyEngineParameters.DictionaryTypes.Default, AbbyyHelper.ScanLanguage.English, false);
            
        }

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public bool ProcessToXml(string inputFile, string outputFile, bool ocrImagesAndText, string configXml, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage)
        {
            // Forwards with scanMicr set to false.
            return ProcessToXml(inputFile, outputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, false);
        }

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public bool ProcessToXml(string inputFile, string outputFile, bool ocrImagesAndText, string configXml, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            const string METHODNAME = CLASS_NAME + ".ProcessToXml";

            // Same argument rules as the PDF path: null, empty and whitespace-only paths all throw
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(inputFile))
                throw new ArgumentNullException("inputFile");
            if (string.IsNullOrWhiteSpace(outputFile))
                throw new ArgumentNullException("outputFile");

            var engineParameters = new AbbyyEngineParameters
            {
                IsLightTextOnDarkBackground = coloredBackground,
                IsLowQualityImage = lowResolutionText,
                PrimaryDictionaryType = ocrDictionaryType,
                ScanLanguage = scanLanguage.ToString().Replace("_And_", "+"),
                ScanMicr = scanMicr
            };

            Diagnostic.TraceInfo(TraceCategory.OCR, this, $"{METHODNAME} : Converting {inputFile} to {outputFile}.");
            MemoryStream documentStream = null;

            try
            {
                // configXml goes to AbbyyHelper unchanged; false again means a published
                // non-licensing failure, and no file is written.
                if (!ExportToXml(inputFile, ocrImagesAndText, configXml, out documentStream, engineParameters))
                {
                    return false;
                }

                using (var fs = File.Create(outputFile))
                {
                    // Rewound for the same reason as in the PDF path, because CopyTo starts at the
                    // current position.
                    documentStream.Position = 0;
                    documentStream.CopyTo(fs);
                }
                return true;
            }
            finally
            {
                documentStream?.Dispose();
                documentStream = null;
            }
        }

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public string ProcessToXml(string inputFile, string configXml)
        {
            // Basic overload of the string-returning family; nothing is written to disk.
            return ProcessToXml(inputFile, false, configXml, false, false,
                AbbyyEngineParameters.DictionaryTypes.Default, AbbyyHelper.ScanLanguage.English, false);
        }

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public string ProcessToXml(string inputFile, bool ocrImagesAndText, string configXml, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage)
        {
            // Forwards with scanMicr set to false.
            return ProcessToXml(inputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, false);
        }

        /// <summary>
        /// Extracts text from image or document and exports an XML document with the extracted text.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image or document and exports an XML document with the extracted text.")]
        public string ProcessToXml(string inputFile, bool ocrImagesAndText, string configXml, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            const string METHODNAME = CLASS_NAME + ".ProcessToXml";

            // No output path is needed here, so only the input is checked.
            if (string.IsNullOrWhiteSpace(inputFile))
                throw new ArgumentNullException("inputFile");
            
            var engineParameters = new AbbyyEngineParameters
            {
                IsLightTextOnDarkBackground = coloredBackground,
                IsLowQualityImage = lowResolutionText,
                PrimaryDictionaryType = ocrDictionaryType,
                ScanLanguage = scanLanguage.ToString().Replace("_And_", "+"),
                ScanMicr = scanMicr
            };

            Diagnostic.TraceInfo(TraceCategory.OCR, this, METHODNAME + " : Converting " + inputFile + " returning XML string.");

            MemoryStream documentStream;
            // A failed export is reported as an empty string instead of false, since this overload
            // returns the XML itself.
            if (!ExportToXml(inputFile, ocrImagesAndText, configXml, out documentStream, engineParameters))
            {
                return string.Empty;
            }
            
            // ToArray copies the whole buffer regardless of Position, so unlike the file overloads
            // no rewind is needed.
            byte[] data = documentStream.ToArray();
            string buffer;
            // UTF-8 is the default, but byte-order-mark detection is on, so a UTF-16 BOM switches
            // the decoding and a UTF-8 BOM is stripped rather than ending up in the returned
            // string.
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
            {
                buffer = reader.ReadToEnd();
            }

            return buffer;
        }

        #endregion

        #region To Text

        /// <summary>
        /// Extracts text from image and returns it as a string.
        /// </summary>
        /// <param name="extractedText">Output text.</param>
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Description("Extracts text from image and returns it as a string.")]
        public bool ProcessToText(string inputFile, out string extractedText)
        {
            return ProcessToText(inputFile, out extractedText, false, false, false,
                AbbyyEngineParameters.DictionaryTypes.Default, AbbyyHelper.ScanLanguage.English, false);
        }

        /// <summary>
        /// Extracts text from image and returns it as a string.
        /// </summary>
        /// <param name="extractedText">Output text.</param>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image and returns it as a string.")]
        public bool ProcessToText(string inputFile, out string extractedText, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage)
        {
            return ProcessToText(inputFile, out extractedText, ocrImagesAndText, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, false);
        }

        /// <summary>
        /// Extracts text from image and returns it as a string.
        /// </summary>
        /// <param name="extractedText">Output text.</param>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        [Description("Extracts text from image and returns it as a string.")]
        public bool ProcessToText(string inputFile, out string extractedText, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
                AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            // Assigned first so the out parameter has a value on the false return path.
            extractedText = "";
            const string METHODNAME = CLASS_NAME + ".ProcessToText";

            if (string.IsNullOrWhiteSpace(inputFile))
                throw new ArgumentNullException("inputFile");

            Diagnostic.TraceInfo(TraceCategory.OCR, this, METHODNAME + " : Extracting text from " + inputFile + ".");

            try
            {
                MemoryStream documentStream;
                // Unlike the PDF and XML paths, the input is read inside this method's own try, so
                // a missing or unreadable file is published and returned as false rather than
                // thrown.
                var retVal = GetAbbyyExportParams(inputFile, out documentStream);

                // Built after the input has been read; the language string uses the same "_And_"
                // to "+" conversion as the other full overloads.
                var engineParameters = new AbbyyEngineParameters
                {
                    IsLightTextOnDarkBackground = coloredBackground,
                    IsLowQualityImage = lowResolutionText,
                    PrimaryDictionaryType = ocrDictionaryType,
                    ScanLanguage = scanLanguage.ToString().Replace("_And_", "+"),
                    ScanMicr = scanMicr
                };

                // The returned flag tells the helper whether documentStream holds PDF bytes (true)
                // or raw bytes of some other file type (false).
                AbbyyHelper.ExtractTextFromPdf(documentStream, retVal, ocrImagesAndText,
                    out extractedText, engineParameters);

                return true;
            }
            catch (AbbyyLicensingException ale)
            {
                Diagnostic.PublishException(ale, null);
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ale.SpecificMessage);
                throw;
            }
            catch (Exception e)
            {
                // Every other exception is published and reported only through the false return;
                // extractedText keeps the empty string assigned at entry.
                Diagnostic.PublishException(e, null);
                return false;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Loads the input through GetAbbyyExportParams and runs the PDF export into a new stream
        /// that is returned to the caller. True means documentStream holds the export; licensing
        /// errors are rethrown, and any other exception is published and returned as false.
        /// </summary>
        private bool ExportToPdf(string filePath, bool ocrImagesAndText, bool exportWithoutImages,
            out MemoryStream documentStream, AbbyyEngineParameters engineParameters)
        {
            // Assigned before the try so the out parameter is defined even when an exception
            // leaves the method.
            documentStream = null;

            MemoryStream mergedDocStream = null;
            try
            {
                var retVal = GetAbbyyExportParams(filePath, out mergedDocStream);

                AbbyyHelper.ExportToPdf(mergedDocStream, retVal,
                    ocrImagesAndText, exportWithoutImages, out documentStream, engineParameters);

                return true;
            }
            catch (AbbyyLicensingException ale)
            {
                Diagnostic.PublishException(ale, null);
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ale.SpecificMessage);
                throw;
            }
            catch (Exception e)
            {
                Diagnostic.PublishException(e, null);
                return false;
            }
            finally
            {
                // The input stream is used only within this call and is disposed on every path,
                // while the exported documentStream belongs to the caller, who disposes it.
                mergedDocStream?.Dispose();
                mergedDocStream = null;
            }
        }

        /// <summary>
        /// Same flow as ExportToPdf, but the XML export is driven by configXml instead of the image
        /// flag.
        /// </summary>
        private bool ExportToXml(string filePath, bool ocrImagesAndText, string configXml,
            out MemoryStream documentStream, AbbyyEngineParameters engineParameters)
        {
            // Gives the out parameter a value before the try, so it is assigned even if an
            // exception leaves the method.
            documentStream = new MemoryStream();
            try
            {
                MemoryStream mergedDocStream;
                var retVal = GetAbbyyExportParams(filePath, out mergedDocStream);

                AbbyyHelper.ExportToXml(mergedDocStream, retVal, ocrImagesAndText, configXml,
                    out documentStream, engineParameters);

                return true;
            }
            catch (AbbyyLicensingException ale)
            {
                Diagnostic.PublishException(ale, null);
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ale.SpecificMessage);
                throw;
            }
            catch (Exception e)
            {
                Diagnostic.PublishException(e, null);
                return false;
            }
        }

        /// <summary>
        /// Returns the input as a MemoryStream and reports whether that stream holds PDF bytes. The
        /// extension alone picks the case: Word files are rendered to PDF, PDFs are read as is, and
        /// anything else is read raw with a false result.
        /// </summary>
        private bool GetAbbyyExportParams(string inputFilePath, out MemoryStream documentStream)
        {
            documentStream = null;
            // The callers check this already; it is repeated here because ProcessToText and the
            // export helpers all depend on it.
            if (string.IsNullOrWhiteSpace(inputFilePath))
                throw new ArgumentNullException("inputFilePath");

            // Upper-casing makes the match case-insensitive: "scan.Pdf" gives ".PDF". A path with
            // no extension gives an empty string and falls to the default branch.
            switch (Path.GetExtension(inputFilePath).ToUpper())
            {
                case ".DOCX":
                case ".DOC":
                    // The GemBox license is set each time, immediately before DocumentModel is
                    // used.
                    GemBox.Document.ComponentInfo.SetLicense("YOUR-GEMBOX-DOCUMENT-LICENSE-KEY");
                    documentStream = new MemoryStream();
                    // The Word document is loaded from disk and saved as PDF into memory, so the
                    // OCR side receives only PDF or raw file bytes.
                    DocumentModel.Load(inputFilePath).Save(documentStream, SaveOptions.PdfDefault);
                    return true;

                case ".PDF":
                    // The whole file is read into memory, so a missing file raises the usual
                    // File.ReadAllBytes exception here.
                    documentStream = new MemoryStream(File.ReadAllBytes(inputFilePath));
                    return true;

                default:
                    // Any other extension, images included, is passed on as raw bytes; returning
                    // false tells AbbyyHelper the stream is not a PDF.
                    documentStream = new MemoryStream(File.ReadAllBytes(inputFilePath));
                    return false;
            }
        }
        #endregion

        #region XML Configurators

        /// <summary>
        /// Return ProcessToXml configuration options.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Description("Return ProcessToXml configuration options.")]
        public string GetProcessToXmlConfig(bool writeCharAttributes, bool dontWriteBlocksCoordinates, bool writeExtendedCharAttributes, bool writeOriginalImageCoordinates,
            bool writeNameOfBlock, bool writeCharacterFormatting, bool writeParagraphStyles, bool writePagesByElements, bool writeAsciiCharAttributes,
            bool writeWordRecognitionVariants, bool writeCharRecognitionVariants, bool writeLogicalStructure, bool writeFontStyles,
            bool writeOneCharForTab, bool checkResult)
        {
            // Each bool is inserted with its default string form, so true becomes "True":
            // writeCharAttributes set to true yields
            // <XML_WRITE_CHAR_ATTRIBUTES>True</XML_WRITE_CHAR_ATTRIBUTES>. The line-break format
            // and page-cache size are fixed, and the verbatim string keeps its leading newline and
            // tabs.
            var configXml = $@"
									<xmlStorage>
										<exportParams FobjExternalName='Export.XMLExportParams' xmlObjectVersion='7'>
											<lineBreakFormat>LBF_Win</lineBreakFormat>
											<maxPagesInCache>30</maxPagesInCache>
											<binaryAttributes>
												<XML_CHECK_RESULT>{checkResult}</XML_CHECK_RESULT>
												<XML_DONT_WRITE_BLOCKS_COORDINATES>{dontWriteBlocksCoordinates}</XML_DONT_WRITE_BLOCKS_COORDINATES>
												<XML_WRITE_ASCII_CHAR_ATTRIBUTES>{writeAsciiCharAttributes}</XML_WRITE_ASCII_CHAR_ATTRIBUTES>
												<XML_WRITE_CHAR_ATTRIBUTES>{writeCharAttributes}</XML_WRITE_CHAR_ATTRIBUTES>
												<XML_WRITE_CHAR_RECOGNITION_VARIANTS>{writeCharRecognitionVariants}</XML_WRITE_CHAR_RECOGNITION_VARIANTS>
												<XML_WRITE_CHARACTER_FORMATTING>{writeCharacterFormatting}</XML_WRITE_CHARACTER_FORMATTING>
												<XML_WRITE_EXTENDED_CHAR_ATTRIBUTES>{writeExtendedCharAttributes}</XML_WRITE_EXTENDED_CHAR_ATTRIBUTES>
												<XML_WRITE_FONT_STYLES>{writeFontStyles}</XML_WRITE_FONT_STYLES>
												<XML_WRITE_LOGICAL_STRUCTURE>{writeLogicalStructure}</XML_WRITE_LOGICAL_STRUCTURE>
												<XML_WRITE_NAME_OF_BLOCK>{writeNameOfBlock}</XML_WRITE_NAME_OF_BLOCK>
												<XML_WRITE_ONE_CHAR_FOR_TAB>{writeOneCharForTab}</XML_WRITE_ONE_CHAR_FOR_TAB>
												<XML_WRITE_ORIGINAL_IMAGE_COORDINATES>{writeOriginalImageCoordinates}</XML_WRITE_ORIGINAL_IMAGE_COORDINATES>
												<XML_WRITE_PAGES_BY_ELEMENTS>{writePagesByElements}</XML_WRITE_PAGES_BY_ELEMENTS>
												<XML_WRITE_PARAGRAPH_STYLES>{writeParagraphStyles}</XML_WRITE_PARAGRAPH_STYLES>
												<XML_WRITE_WORD_RECOGNITION_VARIANTS>{writeWordRecognitionVariants}</XML_WRITE_WORD_RECOGNITION_VARIANTS>
											</binaryAttributes>
										</exportParams>
									</xmlStorage>
									";

            // The returned text is meant to be passed as configXml to the ProcessToXml overloads;
            // nothing here checks it against the engine.
            return configXml;
        }

        #endregion
    }
}
