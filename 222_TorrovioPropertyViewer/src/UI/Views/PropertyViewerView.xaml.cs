/*
 * Code-behind for a WPF view whose only job is to load its markup-defined layout when constructed.
 */
using Torrovio.PropertyViewer;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.PropertyViewer.UI.Views
{
   /// <summary>
   /// Interaction logic for PropertyViewerView.xaml
   /// </summary>
   public partial class PropertyViewerView
   {
      public PropertyViewerView()
      {
         // Builds the elements declared in the markup, so named controls are null until this runs.
         InitializeComponent();
      }
   }
}
