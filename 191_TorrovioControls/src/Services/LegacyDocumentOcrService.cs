/*
 * Makes the document OCR service injectable by forwarding text and XML extraction calls to the
 * injected IDocumentOcrService. The text overloads keep the inner bool result and hand back the
 * text through an out parameter. The XML overloads return only the XML string the inner call
 * writes out. Longer overloads add flags, a dictionary type, a scan language and, in the longest,
 * scanMicr, all passed through untouched and in the same order.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Torrovio.RaltaRix;
using RaltaRixOcr = RaltaRix.OCR;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Make the IDocumentOcrService injectable.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Service( typeof( ILegacyDocumentOcrService ), ServiceType.Bean )]
    [ToolboxBitmap( typeof( ILegacyDocumentOcrService ), "DocumentOCR.bmp" )]
    public class LegacyDocumentOcrService : ILegacyDocumentOcrService
    {
        readonly IDocumentOcrService mDocumentOcrService;

        public LegacyDocumentOcrService(IDocumentOcrService documentOcrService)
        {
            mDocumentOcrService = documentOcrService;
        }

        #region Text

        public bool ProcessToText(string inputFile, out string extractedText)
        {
            return mDocumentOcrService.ProcessToText(inputFile, out extractedText);
        }

        public bool ProcessToText(string inputFile, out string extractedText, bool ocrImagesAndText, bool coloredBackground,
            bool lowResolutionText, RaltaRixOcr.AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
            RaltaRixOcr.AbbyyHelper.ScanLanguage scanLanguage)
        {
            return mDocumentOcrService.ProcessToText(inputFile, out extractedText, ocrImagesAndText,
                coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage);
        }

        public bool ProcessToText(string inputFile, out string extractedText, bool ocrImagesAndText, bool coloredBackground,
            bool lowResolutionText, RaltaRixOcr.AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
            RaltaRixOcr.AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            return mDocumentOcrService.ProcessToText(inputFile, out extractedText, ocrImagesAndText,
                coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, scanMicr);
        }

        #endregion

        #region XML

        /// <summary>
        /// Callers get only the string the inner call writes to xml, with no separate success flag
        /// to inspect.
        /// </summary>
        public string ProcessToXml(string inputFile, string configXml)
        {
            string xml;
            mDocumentOcrService.ProcessToXml(inputFile, out xml, configXml);
            return xml;
        }

        /// <summary>
        /// configXml comes third here but second in the two-argument overload. In both, the inner
        /// call receives it after inputFile and xml, in the order its own parameters expect.
        /// </summary>
        public string ProcessToXml(string inputFile, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, RaltaRixOcr.AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
            RaltaRixOcr.AbbyyHelper.ScanLanguage scanLanguage)
        {
            string xml;
            mDocumentOcrService.ProcessToXml(inputFile, out xml, ocrImagesAndText, configXml, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage);
            return xml;
        }

        public string ProcessToXml(string inputFile, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, RaltaRixOcr.AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
            RaltaRixOcr.AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            string xml;
            mDocumentOcrService.ProcessToXml(inputFile, out xml, ocrImagesAndText, configXml, coloredBackground, lowResolutionText,
                ocrDictionaryType, scanLanguage, scanMicr);
            return xml;
        }

        #endregion
    }
}
