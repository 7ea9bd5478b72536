using System.IO;
using RaltaRix.DocumentOcr;
using RaltaRix.OCR;
using Torrovio.RaltaRix;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// The automations' document OCR, done by the DocumentOcr component: a text file is the text it extracts, written out;
    /// an XML string is its XML, empty where it failed.
    /// </summary>
    [Service(typeof(IDocumentOcrService), ServiceType.Bean)]
    public class DocumentOcrService : IDocumentOcrService
    {
        private readonly DocumentOcr mDocumentOcr = new DocumentOcr();

        public bool ProcessToPdfFile(string inputFile, string outputFile, bool exportWithoutImages) =>
            mDocumentOcr.ProcessToPdf(inputFile, outputFile, exportWithoutImages);

        public bool ProcessToPdfFile(string inputFile, string outputFile, bool exportWithoutImages, bool ocrImagesAndText, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage) =>
            mDocumentOcr.ProcessToPdf(inputFile, outputFile, exportWithoutImages, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage);

        public bool ProcessToPdfFile(string inputFile, string outputFile, bool exportWithoutImages, bool ocrImagesAndText, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr) =>
            mDocumentOcr.ProcessToPdf(inputFile, outputFile, exportWithoutImages, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage, scanMicr);

        public bool ProcessToXmlFile(string inputFile, string outputFile, string configXml) =>
            mDocumentOcr.ProcessToXml(inputFile, outputFile, configXml);

        public bool ProcessToXmlFile(string inputFile, string outputFile, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage) =>
            mDocumentOcr.ProcessToXml(inputFile, outputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage);

        public bool ProcessToXmlFile(string inputFile, string outputFile, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr) =>
            mDocumentOcr.ProcessToXml(inputFile, outputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage, scanMicr);

        public bool ProcessToXml(string inputFile, out string outputXml, string configXml)
        {
            outputXml = mDocumentOcr.ProcessToXml(inputFile, configXml);
            return outputXml.Length > 0;
        }

        public bool ProcessToXml(string inputFile, out string outputXml, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage)
        {
            outputXml = mDocumentOcr.ProcessToXml(inputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage);
            return outputXml.Length > 0;
        }

        public bool ProcessToXml(string inputFile, out string outputXml, bool ocrImagesAndText, string configXml, bool coloredBackground,
            bool lowResolutionText, AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr)
        {
            outputXml = mDocumentOcr.ProcessToXml(inputFile, ocrImagesAndText, configXml, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage, scanMicr);
            return outputXml.Length > 0;
        }

        public bool ProcessToTextFile(string inputFile, string outputFile) =>
            WriteText(mDocumentOcr.ProcessToText(inputFile, out string text), text, outputFile);

        public bool ProcessToTextFile(string inputFile, string outputFile, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
            AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage) =>
            WriteText(mDocumentOcr.ProcessToText(inputFile, out string text, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage), text, outputFile);

        public bool ProcessToTextFile(string inputFile, string outputFile, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
            AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr) =>
            WriteText(mDocumentOcr.ProcessToText(inputFile, out string text, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage, scanMicr), text, outputFile);

        public bool ProcessToText(string inputFile, out string outputText) =>
            mDocumentOcr.ProcessToText(inputFile, out outputText);

        public bool ProcessToText(string inputFile, out string outputText, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
            AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage) =>
            mDocumentOcr.ProcessToText(inputFile, out outputText, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage);

        public bool ProcessToText(string inputFile, out string outputText, bool ocrImagesAndText, bool coloredBackground, bool lowResolutionText,
            AbbyyEngineParameters.DictionaryTypes ocrDictionaryType, AbbyyHelper.ScanLanguage scanLanguage, bool scanMicr) =>
            mDocumentOcr.ProcessToText(inputFile, out outputText, ocrImagesAndText, coloredBackground, lowResolutionText, ocrDictionaryType, scanLanguage, scanMicr);

        public string GetProcessToXmlConfig(bool writeCharAttributes, bool dontWriteBlocksCoordinates, bool writeExtendedCharAttributes,
            bool writeOriginalImageCoordinates, bool writeNameOfBlock, bool writeCharacterFormatting, bool writeParagraphStyles, bool writePagesByElements,
            bool writeAsciiCharAttributes, bool writeWordRecognitionVariants, bool writeCharRecognitionVariants, bool writeLogicalStructure,
            bool writeFontStyles, bool writeOneCharForTab, bool checkResult) =>
            mDocumentOcr.GetProcessToXmlConfig(writeCharAttributes, dontWriteBlocksCoordinates, writeExtendedCharAttributes, writeOriginalImageCoordinates,
                writeNameOfBlock, writeCharacterFormatting, writeParagraphStyles, writePagesByElements, writeAsciiCharAttributes, writeWordRecognitionVariants,
                writeCharRecognitionVariants, writeLogicalStructure, writeFontStyles, writeOneCharForTab, checkResult);

        // the text file holds the extracted text; none is written where the extraction failed
        private static bool WriteText(bool extracted, string text, string outputFile)
        {
            if (extracted)
            {
                File.WriteAllText(outputFile, text);
            }
            return extracted;
        }
    }
}
