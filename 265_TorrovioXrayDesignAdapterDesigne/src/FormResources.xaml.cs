/*
 * Code-behind that only loads the dictionary's markup, so it can be merged into other dictionaries
 * as the example shows.
 */
using System.Windows;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <example>
    /// <![CDATA[ <ResourceDictionary.MergedDictionaries>
    /// <td:FormResources />
    ///  </ResourceDictionary.MergedDictionaries>]]>
    /// </example>
    public partial class FormResources 
    {
        public FormResources()
        {
            InitializeComponent();
        }
    }
}
