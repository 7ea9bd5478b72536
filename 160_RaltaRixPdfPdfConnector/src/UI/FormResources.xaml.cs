/*
 * Code-behind for a XAML resource dictionary: the constructor loads the markup, and the constants
 * give ARGB highlight colors, each built by OR-ing an alpha byte into a 24-bit RGB value.
 */
using System.Windows;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    public partial class FormResources : ResourceDictionary
    {
        /// <summary>
        /// Plain RGB values with a zero alpha byte, so OR-ing an alpha into them changes nothing
        /// else.
        /// </summary>
        private const int TORROVIO_ORANGE = 0xEC5A28;
        private const int TORROVIO_YELLOW = 0xF9CB55;
        private const int TORROVIO_TEAL = 0x00A6A7;
        private const int TORROVIO_LIGHT_GRAY = 0xD2D0CE;
        private const int TORROVIO_DARK_GRAY = 0xABA9AB;

        /// <summary>
        /// Both alpha bytes are at most 0x7F, which keeps every combined color a positive value
        /// that fits in a const int.
        /// </summary>
        private const int HIGHLIGHT_FILL_ALPHA = 0x33000000;
        private const int HIGHLIGHT_BORDER_ALPHA = 0x7F000000;

        /// <summary>
        /// For example, 0x33000000 | 0xEC5A28 gives 0x33EC5A28.
        /// </summary>
        public const int HIGHLIGHT_COLOR = HIGHLIGHT_FILL_ALPHA | TORROVIO_ORANGE;
        public const int HIGHLIGHT_BORDER_COLOR = HIGHLIGHT_BORDER_ALPHA | TORROVIO_ORANGE;
        public const int VALUE_HIGHLIGHT_COLOR = HIGHLIGHT_FILL_ALPHA | TORROVIO_YELLOW;
        public const int VALUE_HIGHLIGHT_BORDER_COLOR = HIGHLIGHT_BORDER_ALPHA | TORROVIO_YELLOW;
        public const int BEFORE_WS_HIGHLIGHT_COLOR = HIGHLIGHT_FILL_ALPHA | TORROVIO_DARK_GRAY;
        public const int BEFORE_WS_HIGHLIGHT_BORDER_COLOR = HIGHLIGHT_BORDER_ALPHA | TORROVIO_DARK_GRAY;
        public const int AFTER_WS_HIGHLIGHT_COLOR = HIGHLIGHT_FILL_ALPHA | TORROVIO_LIGHT_GRAY;
        public const int AFTER_WS_HIGHLIGHT_BORDER_COLOR = HIGHLIGHT_BORDER_ALPHA | TORROVIO_LIGHT_GRAY;
        public const int PAGE_CONTEXT_HIGHLIGHT_COLOR = HIGHLIGHT_FILL_ALPHA | TORROVIO_TEAL;
        public const int PAGE_CONTEXT_HIGHLIGHT_BORDER_COLOR = HIGHLIGHT_BORDER_ALPHA | TORROVIO_TEAL;
        /// <summary>
        /// Written as a full ARGB value rather than built from the alpha and RGB constants above.
        /// </summary>
        public const int RECONCILIATION_HIGHLIGHT_COLOR = 0x7FF1FB82;

        public FormResources()
        {
            InitializeComponent();
        }
    }
}
