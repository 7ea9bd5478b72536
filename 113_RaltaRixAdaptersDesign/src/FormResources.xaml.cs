/*
 * Code-behind for a resource dictionary that only loads its markup.
 */
using System.Windows;

namespace RaltaRix.Adapters.Design
{
  /// <summary>
  /// Interaction logic for FormResources.xaml
  /// </summary>
  public partial class FormResources : ResourceDictionary
  {
    public FormResources() => this.InitializeComponent();
  }
}
