/*
 * Contract for building a Word document with the Open XML SDK. Initialize it with a path, add
 * text, images, padding and footer content, then call SaveWordDocument. It is IDisposable, so it
 * is meant to be disposed after use.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using JustificationValues = DocumentFormat.OpenXml.Wordprocessing.JustificationValues;

namespace Torrovio.Recording.Services
{
    public interface IWordDocumentService : IDisposable
    {
        void Initialize(string docPath);
        Body GenerateFooterSettings();
        void GenerateFooterPart(string documentTitle);
        void AddWordDocPadding(int numLines, JustificationValues justification, int fontSize = 10, string font = "Arial");
        void AddWordDocImage(System.Drawing.Image img, JustificationValues justification);
        /// <summary>
        /// Text defaults to 10-point Arial and is drawn blue unless drawBlue is false.
        /// </summary>
        void AddWordDocText(string textToAdd, JustificationValues justification, int fontSize = 10, string font = "Arial", bool drawBlue = true);
        void AddNoScreenshotPart();
        void AddWordDocBody(Body body);
        void SaveWordDocument();
    }
}
