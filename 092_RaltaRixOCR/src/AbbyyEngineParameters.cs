/*
 * Carries the settings for one OCR run as plain, unvalidated properties, mixing local flags and
 * dictionary choices with FREngine preparation and processing objects.
 */
namespace RaltaRix.OCR
{
    using FREngine;

    public class AbbyyEngineParameters
    {
        public enum DictionaryTypes
        {
            Normal = 0,
            AlphaOnly = 1,
            NumOnly = 2,
            AlphaAndSymbolsOnly = 3,
            NumAndSymbolsOnly = 4,
            // The names other callers give the unrestricted (system) dictionary.
            Default = Normal,
            System = Normal
        }

        #region Public Properties

        public bool IsLightTextOnDarkBackground { get; set; }

        public bool IsLowQualityImage { get; set; }

        /// <summary>
        /// Unset, both dictionary properties hold 0, which is Normal.
        /// </summary>
        public DictionaryTypes PrimaryDictionaryType { get; set; }

        public DictionaryTypes SecondaryDictionaryType { get; set; }

        /// <summary>
        /// This is null until a caller assigns it.
        /// </summary>
        public string ScanLanguage { get; set; }

        public bool ScanMicr { get; set; }

        public AutomateChildParameters.DistanceFrom DistanceFromPosition { get; set; }

        /// <summary>
        /// It starts at 0, and nothing here checks its range.
        /// </summary>
        public int DistanceLimit { get; set; }

        public PrepareImageMode PrepareImageMode { get; set; }

        /// <summary>
        /// It holds a reference only and stays null until assigned.
        /// </summary>
        public DocumentProcessingParams DocProcessingParams { get; set; }

        #endregion
    }
}
