/*
 * Code-behind for the explorer view. Each time DataContext changes, it pushes the view's QuickAdd
 * dependency property into the data context's "QuickAdd" property through a one-way-to-source
 * binding. The binding is removed when the view is first unloaded.
 */
using System.Windows;
using System.Windows.Data;
using Torrovio.Design.UI.Controls;

namespace Torrovio.ObjectExplorer.UI.Views;

/// <summary>
/// Interaction logic for ObjectExplorerView.xaml
/// </summary>
public partial class ObjectExplorerView
{
    public ObjectExplorerView()
    {
        InitializeComponent();
        this.Unloaded += this.ObjectExplorerView_Unloaded;
    }

    protected override void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Source is the new DataContext. SetBinding replaces the previous binding, so only the
        // current context receives QuickAdd.
        Binding binding = new("QuickAdd")
        {
            Mode = BindingMode.OneWayToSource,
            Source = this.DataContext
        };

        this.SetBinding(QuickAddProperty, binding);

        base.OnDataContextChanged(sender, e);
    }

    private void ObjectExplorerView_Unloaded(object sender, RoutedEventArgs e)
    {
        // The handler detaches itself, so it only runs on the first unload.
        this.Unloaded -= this.ObjectExplorerView_Unloaded;

        BindingOperations.ClearBinding(this, QuickAddProperty);
    }
}
