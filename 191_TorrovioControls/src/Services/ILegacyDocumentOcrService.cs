/*
 * Runs OCR on an input file to produce plain text or XML. Each has a short form, a form with
 * recognition settings, and that form plus scanMicr.
 */
using RaltaRix.OCR;

namespace Torrovio.Controls.Services;

public interface ILegacyDocumentOcrService
{
    /// <summary>
    /// Text extraction reports success as a bool and passes the text back through extractedText.
    /// </summary>
    bool ProcessToText(
        string inputFile,
        out string extractedText);

    bool ProcessToText(
        string inputFile,
        out string extractedText,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);

    bool ProcessToText(
        string inputFile,
        out string extractedText,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);

    /// <summary>
    /// Unlike ProcessToXml on IDocumentOcrService, this returns the XML string itself instead of a
    /// bool with an out parameter, so there is no separate success flag.
    /// </summary>
    string ProcessToXml(
        string inputFile,
        string configXml);

    string ProcessToXml(
        string inputFile,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);

    string ProcessToXml(
        string inputFile,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);
}
