// Stands in for Interop.FREngine.dll: the COM interfaces of the ABBYY FineReader Engine that the product calls.
// The engine is a native library loaded at run time, which this machine does not have.
using System;

namespace FREngine
{
    public interface DocumentProcessingParams
    {
        PageProcessingParams PageProcessingParams { get; }
        bool PerformSynthesis { get; set; }
        SynthesisParamsForDocument SynthesisParamsForDocument { get; }
    }

    public interface FRDocument
    {
        void AddImageFileFromStream(object p0, object p1, object p2, object p3, string p4);
        void AddImageFileFromStream(object p0, object p1, PrepareImageMode p2, object p3, string p4);
        void Close();
        FRPages Pages { get; }
        void ExportToMemory(object p0, FileExportFormatEnum p1, PDFExportParams p2);
        void ExportToMemory(object p0, FileExportFormatEnum p1, XMLExportParams p2);
        PlainText PlainText { get; }
        void Process(object p0);
        void Process(DocumentProcessingParams p0);
        void Recognize(object p0, object p1);
    }

    public interface FontSet
    {
        SystemFontSet SystemFontSet { get; }
    }

    public interface ICheckmarkBlock
    {
        CheckmarkStateEnum CheckmarkState { get; }
        CheckmarkTypeEnum CheckmarkType { get; set; }
    }

    public interface IEngine
    {
        DocumentProcessingParams CreateDocumentProcessingParams();
        FRDocument CreateFRDocument();
        PDFExportParams CreatePDFExportParams();
        PrepareImageMode CreatePrepareImageMode();
        Region CreateRegion();
        TextLanguage CreateTextLanguage();
        XMLExportParams CreateXMLExportParams();
        void LoadPredefinedProfile(string p0);
        PredefinedLanguages PredefinedLanguages { get; }
    }

    public interface IFileWriter
    {
    }

    public interface IParagraphLine
    {
        int Bottom { get; }
        int CharCount { get; }
        int FirstCharIndex { get; }
        int Left { get; }
        int Right { get; }
        int Top { get; }
    }

    public interface IPredefinedLanguage
    {
        ITextLanguage TextLanguage { get; }
    }

    public interface IReadStream
    {
    }

    public interface ITextLanguage
    {
        string InternalName { get; }
    }

    public interface ObjectsExtractionParams
    {
        bool DetectTextOnPictures { get; set; }
        SourceContentReuseModeEnum SourceContentReuseMode { get; set; }
    }

    public interface PDFExportParams
    {
        PDFFeatures PDFFeatures { get; }
        PDFExportScenarioEnum Scenario { get; set; }
        PDFExportModeEnum TextExportMode { get; set; }
    }

    public interface PDFFeatures
    {
        FontEmbeddingModeEnum FontEmbeddingMode { get; set; }
    }

    public interface PageAnalysisParams
    {
        bool DetectBarcodes { get; set; }
        bool DetectPictures { get; set; }
        bool DetectSeparators { get; set; }
        bool DetectVectorGraphics { get; set; }
    }

    public interface PagePreprocessingParams
    {
        ThreeStatePropertyValueEnum CorrectSkew { get; set; }
    }

    public interface PageProcessingParams
    {
        ObjectsExtractionParams ObjectsExtractionParams { get; }
        PageAnalysisParams PageAnalysisParams { get; }
        PagePreprocessingParams PagePreprocessingParams { get; }
        RecognizerParams RecognizerParams { get; }
    }

    public interface PlainText
    {
        string Text { get; }
    }

    public interface PredefinedLanguages
    {
        IPredefinedLanguage Find(string p0);
    }

    public interface PrepareImageMode
    {
        bool EnhanceLocalContrast { get; set; }
        bool InvertImage { get; set; }
        bool UseFastBinarization { get; set; }
    }

    public interface RecognizerParams
    {
        bool DetectTextTypesIndependently { get; set; }
        void SetPredefinedTextLanguage(string p0);
        ITextLanguage TextLanguage { get; set; }
        int TextTypes { get; set; }
    }

    public interface SynthesisParamsForDocument
    {
        FontSet FontSet { get; }
    }

    public interface SystemFontSet
    {
        int FontNamesFilter { get; set; }
    }

    public interface TextLanguage : ITextLanguage
    {
        BaseLanguages BaseLanguages { get; }
    }

    public interface BaseLanguages
    {
        BaseLanguage AddNew();
    }

    public interface BaseLanguage
    {
        void set_LetterSet(BaseLanguageLetterSetEnum p0, string p1);
    }

    public interface FRPages
    {
        int Count { get; }
        FRPage this[int index] { get; }
    }

    public interface FRPage
    {
        ImageDocument ImageDocument { get; }
        Layout Layout { get; }
    }

    public interface ImageDocument
    {
        IImage ColorImage { get; }
    }

    public interface IImage
    {
        int Height { get; }
        int Width { get; }
    }

    public interface Layout
    {
        LayoutBlocks Blocks { get; }
    }

    public interface LayoutBlocks
    {
        IBlock AddNew(BlockTypeEnum p0, Region p1, int p2);
        int Count { get; }
        IBlock this[int index] { get; }
    }

    public interface IBlock
    {
        ICheckmarkBlock GetAsCheckmarkBlock();
        ITextBlock GetAsTextBlock();
        BlockTypeEnum Type { get; }
    }

    public interface ITextBlock
    {
        IText Text { get; }
    }

    public interface IText
    {
        IParagraphs Paragraphs { get; }
    }

    public interface IParagraphs
    {
        int Count { get; }
        IParagraph this[int index] { get; }
    }

    public interface IParagraph
    {
        IParagraphLines Lines { get; }
        string Text { get; }
    }

    public interface IParagraphLines
    {
        int Count { get; }
        IParagraphLine this[int index] { get; }
    }

    public interface Region
    {
        void AddRect(int p0, int p1, int p2, int p3);
    }

    public interface XMLExportParams
    {
        void LoadFromXML(string p0);
    }
}
