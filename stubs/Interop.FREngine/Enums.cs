// Stands in for Interop.FREngine.dll: the enumerations the product uses.
namespace FREngine
{
    public enum FileExportFormatEnum { FEF_RTF, FEF_PDF, FEF_HTML, FEF_TextUnicodeDefaults, FEF_XML }
    public enum TextTypeEnum { TT_Normal, TT_MICR_E13B }
    public enum FontEmbeddingModeEnum { FEM_Auto, FEM_Embed, FEM_NotEmbed }
    public enum SourceContentReuseModeEnum { CRM_Auto, CRM_ContentOnly }
    public enum PDFExportScenarioEnum { PES_Balanced, PES_MaxQuality, PES_MinSize }
    public enum PDFExportModeEnum { PEM_ImageOnText, PEM_TextOnly, PEM_ImageOnly }
    public enum CheckmarkStateEnum { CS_Empty, CS_Checked, CS_Corrected }
    public enum SystemFontNameTypes { SFN_Armenian = 1, SFN_Chinese = 2, SFN_Japanese = 4, SFN_Korean = 8 }
    public enum ThreeStatePropertyValueEnum { TSPV_Auto, TSPV_Yes, TSPV_No }
    public enum CheckmarkTypeEnum { CMT_Square, CMT_Circle, CMT_Empty }
    public enum BlockTypeEnum { BT_Text, BT_Checkmark }
    public enum BaseLanguageLetterSetEnum { BLLS_Alphabet }
}
