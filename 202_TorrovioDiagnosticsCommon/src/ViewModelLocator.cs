using System.ComponentModel;
using System.Windows;
using Torrovio.Shared;

namespace Torrovio.Diagnostics.Common;

/// <summary>
/// Gives the diagnostics' views their view models from the container the registration service set up. A view that
/// sets <c>ViewModelLocator.AutoWireViewModel="True"</c> gets as data context the view model named after it:
/// <c>Root.UI.[...].NameView</c> (or <c>NameWindow</c>) gets <c>Root.ViewModels.NameViewModel</c>.
/// </summary>
public static class ViewModelLocator
{
    private static IDIProvider sProvider;

    public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
        "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, AutoWireViewModelChanged));

    /// <summary>
    /// Sets the container the view models are resolved from.
    /// </summary>
    public static void Initialize(IDIProvider provider)
    {
        sProvider = provider ?? throw new ArgumentNullException(nameof(provider));
    }

    /// <summary>
    /// The view model of the given type from the container, or null: for a view that shows a view model not named
    /// after it (XAML: an ObjectDataProvider over this method).
    /// </summary>
    public static object GetViewModel(Type viewModelType)
    {
        return sProvider?.TryGetInstance(viewModelType);
    }

    public static bool GetAutoWireViewModel(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoWireViewModelProperty);
    }

    public static void SetAutoWireViewModel(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoWireViewModelProperty, value);
    }

    /// <summary>
    /// Full name of the view model of a view type, or null where the type's name does not follow the convention.
    /// </summary>
    public static string GetViewModelTypeName(Type viewType)
    {
        string name = viewType.Name;
        string suffix = new[] { "View", "Window" }.FirstOrDefault(s => name.EndsWith(s) && name.Length > s.Length);
        int uiIndex = (viewType.Namespace ?? string.Empty).IndexOf(".UI", StringComparison.Ordinal);
        if (suffix == null || uiIndex < 0)
        {
            return null;
        }

        return $"{viewType.Namespace.Substring(0, uiIndex)}.ViewModels.{name.Substring(0, name.Length - suffix.Length)}ViewModel";
    }

    private static void AutoWireViewModelChanged(DependencyObject view, DependencyPropertyChangedEventArgs e)
    {
        if (!(bool)e.NewValue || DesignerProperties.GetIsInDesignMode(view) || !(view is FrameworkElement element))
        {
            return;
        }

        string viewModelTypeName = GetViewModelTypeName(view.GetType());
        Type viewModelType = viewModelTypeName == null ? null : view.GetType().Assembly.GetType(viewModelTypeName);
        object viewModel = viewModelType == null ? null : sProvider?.TryGetInstance(viewModelType);
        if (viewModel != null)
        {
            element.DataContext = viewModel;
        }
    }
}
