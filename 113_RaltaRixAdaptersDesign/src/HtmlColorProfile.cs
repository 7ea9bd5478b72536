/*
 * Holds colors for six parts of HTML markup (brackets, tag names, attribute names, attribute
 * values, equals signs and inner text), each black by default and settable on its own.
 */
using System.Drawing;

namespace RaltaRix.Adapters.Design
{
    public class HtmlColorProfile
    {
        public Color BracketColor { get; set; } = Color.Black;

        public Color TagColor { get; set; } = Color.Black;

        public Color AttributeNameColor { get; set; } = Color.Black;

        public Color AttributeValueColor { get; set; } = Color.Black;

        public Color AttributeEqualsColor { get; set; } = Color.Black;

        public Color InnerTextColor { get; set; } = Color.Black;
    }
}
