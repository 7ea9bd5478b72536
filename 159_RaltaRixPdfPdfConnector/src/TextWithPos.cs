/*
 * Pairs a text with its name, bounding Position and a flag marking it as a field, and holds a
 * separate line piece with its line number.
 */
using System.Diagnostics;

namespace RaltaRix.Pdf.PdfConnector
{
    [DebuggerDisplay("Text: {Text}, BaseLine: {BaseLine}, Pos: {Pos}")]
    internal class TextWithPos
    {
        public TextWithPos(string name, string text, Position pos, bool isField)
        {
            Name = name;

            Text = text;

            Pos = pos;

            IsField = isField;

            BaseLine = null;
        }

        public string Name { get; }

        public string Text { get; }

        public Position Pos { get; }

        public bool IsField { get; }

        /// <summary>
        /// Starts null and is set only by callers, linking this entry to another TextWithPos.
        /// </summary>
        public TextWithPos BaseLine { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal class LinePiece
    {
        public string Text { get; set; }

        public int LineNumber { get; set; }

        public LinePiece()
        {

        }

    }

}
