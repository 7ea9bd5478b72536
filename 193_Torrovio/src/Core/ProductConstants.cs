/*
 * Display names for the product family, kept as const strings that are copied into callers.
 * Several share the same opening words, such as RUNTIME, RUNTIME2 and RUNTIME3, so a prefix test
 * would match more than one of them.
 */
namespace Torrovio.Core
{
    public static class ProductConstants
    {
        public const string STUDIO3 = @"Torrovio Robot Studio R25";
        public const string RUNTIME = @"Torrovio Robot Runtime v19";
        public const string RUNTIME2 = @"Torrovio Robot Runtime v22";
        public const string RUNTIME3 = @"Torrovio Robot Runtime R25";
        public const string PNF = @"Torrovio Native Foundation";
        public const string PBE = @"Torrovio Browser Extension";
        public const string RPA = @"Torrovio RPA Service";
        public const string AGILE_DESKTOP2 = @"Torrovio Robotics Agile Desktop";
        public const string AGILE_DESKTOP3 = @"Torrovio Robotics Agile Desktop R25";
        public const string UPDATER = @"Torrovio Synchronization Engine";

        public const string OCR_ESSENTIALS = @"Torrovio Robotics OCR Essentials";
    }
}
