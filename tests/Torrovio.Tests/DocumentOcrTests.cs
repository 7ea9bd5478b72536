using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Moq;
using RaltaRix.Diagnostics;
using RaltaRix.DocumentOcr;
using Torrovio.Controls.Services;
using Torrovio.Core.ServiceManagement;
using Torrovio.RaltaRix;
using Torrovio.Shared.DependencyInjection;
using Xunit;

namespace Torrovio.Tests
{
    public class DocumentOcrTests
    {
        // The OCR engine (ABBYY FREngine.dll) is absent here: each OCR of an image tries to load it on the engine
        // thread, traces the failure, and the component reports the job as failed; a missing file fails before it.
        [Fact]
        public void OcrOfAnImageWithoutTheEngineTracesTheLoadFailureAndReportsFailure()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N"))).FullName;
            string image = Path.Combine(dir, "invoice.png"), pdf = Path.Combine(dir, "invoice.pdf");
            using (var bitmap = new Bitmap(200, 60))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString("Invoice 42", SystemFonts.DefaultFont, Brushes.Black, 10, 20);
                bitmap.Save(image, ImageFormat.Png);
            }
            var messages = new List<string>();
            EventHandler<LogMessageEventArgs> logged = (s, e) => { lock (messages) messages.Add(e.Message); };
            Diagnostic.MessageLogged += logged;
            try
            {
                var ocr = new DocumentOcr();
                Assert.False(ocr.ProcessToText(image, out string text));
                Assert.Equal("", text);
                Assert.False(ocr.ProcessToPdf(image, pdf, false));
                Assert.False(File.Exists(pdf));
                Assert.Equal("", ocr.ProcessToXml(Path.Combine(dir, "missing.pdf"), ""));
                Assert.Throws<ArgumentNullException>(() => ocr.ProcessToText(" ", out _));
            }
            finally
            {
                Diagnostic.MessageLogged -= logged;
                Directory.Delete(dir, true);
            }
            lock (messages)
                Assert.Equal(2, messages.FindAll(m => m.StartsWith("OCR ProcessWorkQueue: Failed to initialize ABBYY engine: ")).Count);
        }

        // An automation's document OCR service (Torrovio.Controls' LegacyDocumentOcrService, which the legacy upgrade puts in projects), made
        // by a run's container from the library's services, extracts through IDocumentOcrService's class, the DocumentOcr component
        [Fact]
        public void TheAutomationsOcrServiceExtractsTextThroughTheDocumentOcrComponent()
        {
            string scan = Path.Combine(Path.GetTempPath(), "scan-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(scan, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            var messages = new List<string>();
            EventHandler<LogMessageEventArgs> logged = (s, e) => { lock (messages) messages.Add(e.Message); };
            Diagnostic.MessageLogged += logged;
            var container = new DIContainer();
            try
            {
                var loader = new BootstrapServiceLoader().LoadBootstrapServices(container);
                container.AddSingleton(() => Mock.Of<ILegacyStartupInitialization>());
                var library = container.GetInstance<IServiceLibraryCreator>().CreateLibraryForAssembly(new ProductAssemblyView(typeof(DocumentOcr).Assembly));
                library.AssemblyEntries.Single().ClassEntries.RemoveAll(c => !c.TypeName.EndsWith("DocumentOcrService"));
                loader.LoadContainerServices(container, library, SupportedContainers.Runner);

                Assert.False(container.GetInstance<ILegacyDocumentOcrService>().ProcessToText(scan, out string text));
                Assert.Equal("", text);
            }
            finally
            {
                Diagnostic.MessageLogged -= logged;
                container.Dispose();
                File.Delete(scan);
            }
            lock (messages)
                Assert.Single(messages, m => m.StartsWith("OCR ProcessWorkQueue: Failed to initialize ABBYY engine: "));
        }
    }
}
