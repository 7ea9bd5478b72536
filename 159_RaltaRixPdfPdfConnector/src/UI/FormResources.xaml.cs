/*
 * Code-behind for a WPF resource dictionary that loads its markup in the constructor and defines
 * packed ARGB color constants for highlights. Each public color ORs an alpha byte into bits 24 to
 * 31 over a 24-bit RGB palette value. Every tint gets a faint fill and a stronger border.
 */
using System.Windows;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    /// <summary>
    /// Interaction logic for FormResources.xaml
    /// </summary>
    public partial class FormResources : ResourceDictionary
    {

        const int TORROVIO_ORANGE = (236 << 16) | (90 << 8) | 40;           // #EC5A28 (236,90,40)
        const int TORROVIO_YELLOW = (249 << 16) | (203 << 8) | 85;          // #F9CB55 (249,203,85)
        const int TORROVIO_TEAL = (0 << 16) | (166 << 8) | (167);           // #00A6A7 (0,166,167)
        const int TORROVIO_LIGHT_GRAY = (0xd2<<16) | (0xd0<<8) | 0xce;      // #D2D0CE (210,208,206)
        const int TORROVIO_DARK_GRAY = (171 << 16) | (169 << 8) | 171;      // #ABA9AB (171,169,171)

        /// <summary>
        /// An alpha of 51 out of 255 gives roughly 20% opacity for fills.
        /// </summary>
        const int HIGHLIGHT_FILL_ALPHA = (51 << 24);
        /// <summary>
        /// An alpha of 127 out of 255 gives roughly 50% opacity, so borders stand out against
        /// fills.
        /// </summary>
        const int HIGHLIGHT_BORDER_ALPHA = (127 << 24);

        /// <summary>
        /// For example, (51 &lt;&lt; 24) | 0xEC5A28 yields 0x33EC5A28.
        /// </summary>
        public const int HIGHLIGHT_COLOR = (HIGHLIGHT_FILL_ALPHA | TORROVIO_ORANGE);
        public const int HIGHLIGHT_BORDER_COLOR = (HIGHLIGHT_BORDER_ALPHA | TORROVIO_ORANGE);

        public const int VALUE_HIGHLIGHT_COLOR = (HIGHLIGHT_FILL_ALPHA | TORROVIO_YELLOW);
        public const int VALUE_HIGHLIGHT_BORDER_COLOR = (HIGHLIGHT_BORDER_ALPHA | TORROVIO_YELLOW);

        public const int BEFORE_WS_HIGHLIGHT_COLOR = (HIGHLIGHT_FILL_ALPHA | TORROVIO_DARK_GRAY);
        public const int BEFORE_WS_HIGHLIGHT_BORDER_COLOR = (HIGHLIGHT_BORDER_ALPHA | TORROVIO_DARK_GRAY);

        public const int AFTER_WS_HIGHLIGHT_COLOR = (HIGHLIGHT_FILL_ALPHA | TORROVIO_LIGHT_GRAY);
        public const int AFTER_WS_HIGHLIGHT_BORDER_COLOR = (HIGHLIGHT_BORDER_ALPHA | TORROVIO_LIGHT_GRAY);

        public const int PAGE_CONTEXT_HIGHLIGHT_COLOR = (HIGHLIGHT_FILL_ALPHA | TORROVIO_TEAL);
        public const int PAGE_CONTEXT_HIGHLIGHT_BORDER_COLOR = (HIGHLIGHT_BORDER_ALPHA | TORROVIO_TEAL);

        /// <summary>
        /// Takes its own 0x7F alpha and an RGB value not drawn from the palette constants.
        /// </summary>
        public const int RECONCILIATION_HIGHLIGHT_COLOR = (0x7F<<24) | 0xF1FB82;

        public FormResources() : base()
        {
            // Loads the dictionary's resources from its markup.
            InitializeComponent();
        }
    }
}
