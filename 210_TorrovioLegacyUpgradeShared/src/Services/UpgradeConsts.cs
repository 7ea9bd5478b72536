/*
 * Holds the relative template paths and file extensions used to find and classify project files.
 * Each extension includes its leading dot so it can be compared directly with Path.GetExtension
 * output. The template paths are backslash-separated and relative.
 */
namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public static class UpgradeConsts
    {
        /// <summary>
        /// The default template relative path
        /// </summary>
        public static readonly string DEFAULT_TEMPLATE_RELATIVE_PATH = @"Templates\Projects\DefaultProject\DefaultProject.torrovioProject";
        public static readonly string DEFAULT_GLOBALS_TEMPLATE_RELATIVE_PATH = @"Templates\Projects\DefaultProject\GlobalContainer.pGlobals";

        /// <summary>
        /// The TORROVIO project extension
        /// </summary>
        public static readonly string TORROVIO_PROJECT_EXTENSION = ".torrovioProject";
        /// <summary>
        /// This, the next four constants and LEGACY_EXTENSION form the set that ProjectHelper
        /// treats as design-component files.
        /// </summary>
        public static readonly string TORROVIO_GLOBALS_EXTENSION = ".pGlobals";
        public static readonly string TORROVIO_AUTOMATION_EXTENSION = ".pAutomation";
        public static readonly string TORROVIO_WINFORM_EXTENSION = ".pWinForm";
        public static readonly string TORROVIO_APPLICATION_EXTENSION = ".pApplication";
        public static readonly string TORROVIO_TEXT_APPLICATION_EXTENSION = ".pTextApplication";
        /// <summary>
        /// This constant and those after it, except LEGACY_EXTENSION, are not part of that
        /// design-component filter.
        /// </summary>
        public static readonly string TORROVIO_OVERRIDES_EXTENSION = ".pOverrides";
        public static readonly string TORROVIO_CITRIX_EXTENSION = ".pCitrix";
        public static readonly string LEGACY_EXTENSION = ".os";
        public static readonly string LEGACY_RESOURCE_EXTENSION = ".resx";
        public static readonly string APPLICATION_BAR_FILE_EXTENSION = ".pAppBar";
        public static readonly string TORROVIO_SCRIPT_EXTENSION = ".cs";
    }
}
