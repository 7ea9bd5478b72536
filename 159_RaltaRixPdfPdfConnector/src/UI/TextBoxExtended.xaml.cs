/*
 * WPF user control code-behind whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    /// <summary>
    /// Interaction logic for TextBoxExtended.xaml
    /// </summary>
    public partial class TextBoxExtended : UserControl
    {
        public TextBoxExtended()
        {
            // Named XAML elements are null until this call builds them.
            InitializeComponent();
        }
    }
}
