// Stands in for GemBox.Document.dll, a paid document component that no registry here serves. The component works
// only with a valid licence key; this stand-in holds none and accepts none, so loading a document refuses.
using System;

namespace GemBox.Document
{
    /// <summary>Licence registration.</summary>
    public static class ComponentInfo
    {
        internal static string LicenseKey { get; private set; }

        public static void SetLicense(string serialKey) => LicenseKey = serialKey;
    }

    public class SaveOptions
    {
        public static SaveOptions PdfDefault { get; } = new SaveOptions();
        public static SaveOptions DocxDefault { get; } = new SaveOptions();
    }

    /// <summary>A document. Loading and saving need the licence.</summary>
    public sealed class DocumentModel
    {
        private DocumentModel() { }

        public static DocumentModel Load(string path) => throw NoLicence();

        public void Save(System.IO.Stream stream, SaveOptions options) => throw NoLicence();

        private static Exception NoLicence() => new InvalidOperationException(
            "GemBox.Document: the licence key '" + ComponentInfo.LicenseKey + "' is not valid. This stand-in accepts no licence key.");
    }
}
