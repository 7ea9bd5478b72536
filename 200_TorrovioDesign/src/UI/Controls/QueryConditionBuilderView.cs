using System.Windows.Controls;

namespace Torrovio.Design.UI.Controls
{
    /// <summary>
    /// The view of the query editor window that builds the conditions of a query; it shows the condition
    /// view models it is given as its data context.
    /// </summary>
    public class QueryConditionBuilderView : UserControl
    {
        public QueryConditionBuilderView()
        {
            Content = new ItemsControl();
            ((ItemsControl)Content).SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding());
        }
    }
}
