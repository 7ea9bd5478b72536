/*
 * Runs OCR on an input file and delivers the result as a PDF file, an XML file, an XML string, a
 * text file or a text string. Each output kind has three overloads. The short one takes no
 * recognition settings. The full one adds image-and-text OCR, colored background, low-resolution
 * text, dictionary type and scan language. The third is the full one plus scanMicr. Every method
 * returns a bool for success, and the in-memory forms hand their result back through an out
 * parameter. GetProcessToXmlConfig builds XML export settings into a string, which is the type the
 * XML methods take as configXml.
 */
using RaltaRix.OCR;

namespace Torrovio.Controls.Services;

public interface IDocumentOcrService
{
    /// <summary>
    /// Only the PDF overloads take exportWithoutImages, and it comes before ocrImagesAndText, so
    /// argument positions here differ from those in the text and XML overloads.
    /// </summary>
    bool ProcessToPdfFile(
        string inputFile,
        string outputFile,
        bool exportWithoutImages);
    bool ProcessToPdfFile(
        string inputFile,
        string outputFile,
        bool exportWithoutImages,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);
    bool ProcessToPdfFile(
        string inputFile,
        string outputFile,
        bool exportWithoutImages,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);

    bool ProcessToXmlFile(
        string inputFile,
        string outputFile,
        string configXml);
    /// <summary>
    /// Here configXml sits between ocrImagesAndText and coloredBackground, unlike the order in the
    /// other families. The bools around it all share one type, so two bool arguments passed in
    /// swapped order still compile.
    /// </summary>
    bool ProcessToXmlFile(
        string inputFile,
        string outputFile,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);
    bool ProcessToXmlFile(
        string inputFile,
        string outputFile,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);


    bool ProcessToXml(
        string inputFile,
        out string outputXml,
        string configXml);
    bool ProcessToXml(
        string inputFile,
        out string outputXml,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);
    bool ProcessToXml(
        string inputFile,
        out string outputXml,
        bool ocrImagesAndText,
        string configXml,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);

    bool ProcessToTextFile(
        string inputFile,
        string outputFile);
    bool ProcessToTextFile(
        string inputFile,
        string outputFile,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);
    bool ProcessToTextFile(
        string inputFile,
        string outputFile,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);

    /// <summary>
    /// The recognized text comes back only through outputText; the return value tells nothing but
    /// success.
    /// </summary>
    bool ProcessToText(
        string inputFile,
        out string outputText);
    bool ProcessToText(
        string inputFile,
        out string outputText,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage);
    bool ProcessToText(
        string inputFile,
        out string outputText,
        bool ocrImagesAndText,
        bool coloredBackground,
        bool lowResolutionText,
        AbbyyEngineParameters.DictionaryTypes ocrDictionaryType,
        AbbyyHelper.ScanLanguage scanLanguage,
        bool scanMicr);

    /// <summary>
    /// Each of the fifteen positional bools turns one XML export option on or off. Named arguments
    /// keep a call readable and stop two adjacent flags from being swapped without notice.
    /// </summary>
    string GetProcessToXmlConfig(
        bool writeCharAttributes,
        bool dontWriteBlocksCoordinates,
        bool writeExtendedCharAttributes,
        bool writeOriginalImageCoordinates,
        bool writeNameOfBlock,
        bool writeCharacterFormatting,
        bool writeParagraphStyles,
        bool writePagesByElements,
        bool writeAsciiCharAttributes,
        bool writeWordRecognitionVariants,
        bool writeCharRecognitionVariants,
        bool writeLogicalStructure,
        bool writeFontStyles,
        bool writeOneCharForTab,
        bool checkResult);
}
