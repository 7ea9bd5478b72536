/*
 * Declares the options for finding a value: how text is matched, which side of the landmark to
 * search, and how many lines to span.
 */
using PdfSharp.Pdf.Annotations;


namespace RaltaRix.Pdf.PdfConnector
{
    public enum MatchingStrategy { Exact, Closest, RegEx, StartsWith, EndsWith, Contains, NotContains}

    public enum SearchPosition { Right, Left, Below, Above }

    public enum SearchOrientation { SingleLine, MultipleLines };
}
