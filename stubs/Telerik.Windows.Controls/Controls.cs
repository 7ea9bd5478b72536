// Stands in for Telerik UI for WPF (Telerik.Windows.Controls and related assemblies), a paid control suite that
// no registry here serves. A small working replacement built on the WPF controls, with only the types and
// members the product uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>A text box that shows <see cref="WatermarkContent"/> while it is empty.</summary>
    public class RadWatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkContentProperty =
            DependencyProperty.Register(nameof(WatermarkContent), typeof(object), typeof(RadWatermarkTextBox), new PropertyMetadata(null));

        public object WatermarkContent
        {
            get => GetValue(WatermarkContentProperty);
            set => SetValue(WatermarkContentProperty, value);
        }
    }

    /// <summary>A combo box that can also keep several selected items.</summary>
    public class RadComboBox : ComboBox
    {
        public static readonly DependencyProperty AllowMultipleSelectionProperty =
            DependencyProperty.Register(nameof(AllowMultipleSelection), typeof(bool), typeof(RadComboBox), new PropertyMetadata(false));

        public RadComboBox()
        {
            SelectedItems = new ObservableCollection<object>();
        }

        public bool AllowMultipleSelection
        {
            get => (bool)GetValue(AllowMultipleSelectionProperty);
            set => SetValue(AllowMultipleSelectionProperty, value);
        }

        public ObservableCollection<object> SelectedItems { get; }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (!AllowMultipleSelection)
            {
                SelectedItems.Clear();
                if (SelectedItem != null) SelectedItems.Add(SelectedItem);
            }
            base.OnSelectionChanged(e);
        }
    }

    /// <summary>A button that opens <see cref="DropDownContent"/> in a popup when clicked.</summary>
    public class RadDropDownButton : ContentControl
    {
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(RadDropDownButton), new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register(nameof(DropDownContent), typeof(object), typeof(RadDropDownButton), new PropertyMetadata(null));

        public static readonly DependencyProperty DropDownPlacementProperty =
            DependencyProperty.Register(nameof(DropDownPlacement), typeof(PlacementMode), typeof(RadDropDownButton), new PropertyMetadata(PlacementMode.Bottom));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(RadDropDownButton), new PropertyMetadata(null));

        private readonly Popup mPopup;

        public RadDropDownButton()
        {
            mPopup = new Popup { PlacementTarget = this, StaysOpen = false };
            mPopup.Closed += (s, e) => IsOpen = false;
        }

        public event RoutedEventHandler DropDownOpening;
        public event RoutedEventHandler DropDownOpened;
        public event RoutedEventHandler DropDownClosed;

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DropDownContent
        {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public PlacementMode DropDownPlacement
        {
            get => (PlacementMode)GetValue(DropDownPlacementProperty);
            set => SetValue(DropDownPlacementProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadDropDownButton)d;
            if ((bool)e.NewValue)
            {
                button.DropDownOpening?.Invoke(button, new RoutedEventArgs());
                button.mPopup.Placement = button.DropDownPlacement;
                button.mPopup.Child = button.DropDownContent as UIElement ?? new ContentPresenter { Content = button.DropDownContent };
                button.mPopup.IsOpen = true;
                button.DropDownOpened?.Invoke(button, new RoutedEventArgs());
            }
            else
            {
                button.mPopup.IsOpen = false;
                button.DropDownClosed?.Invoke(button, new RoutedEventArgs());
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            IsOpen = !IsOpen;
            if (Command?.CanExecute(null) == true) Command.Execute(null);
        }
    }

    public class RadTreeView : TreeView
    {
    }

    public class RadTreeViewItem : TreeViewItem
    {
    }

    public class RadTabControl : TabControl
    {
    }

    /// <summary>Shows the properties of <see cref="Item"/>; with <see cref="AutoGeneratePropertyDefinitions"/> it lists
    /// the item's browsable properties itself. Each definition is a row: its display name and a <see cref="PropertyGridField"/>
    /// holding its editor.</summary>
    public class RadPropertyGrid : Control
    {
        public static readonly DependencyProperty EditorTemplateSelectorProperty =
            DependencyProperty.Register(nameof(EditorTemplateSelector), typeof(DataTemplateSelector), typeof(RadPropertyGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register(nameof(Item), typeof(object), typeof(RadPropertyGrid), new PropertyMetadata(null, OnItemChanged));

        public static readonly DependencyProperty AutoGeneratePropertyDefinitionsProperty =
            DependencyProperty.Register(nameof(AutoGeneratePropertyDefinitions), typeof(bool), typeof(RadPropertyGrid), new PropertyMetadata(true));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(RadPropertyGrid), new PropertyMetadata(false));

        public RadPropertyGrid()
        {
            PropertyDefinitions = new PropertyDefinitionCollection();
            var row = new FrameworkElementFactory(typeof(UniformGrid));
            row.SetValue(UniformGrid.ColumnsProperty, 2);
            var name = new FrameworkElementFactory(typeof(TextBlock));
            name.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding(nameof(PropertyDefinition.DisplayName)));
            row.AppendChild(name);
            row.AppendChild(new FrameworkElementFactory(typeof(PropertyGridField)));
            var fields = new FrameworkElementFactory(typeof(ItemsControl));
            fields.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding(nameof(PropertyDefinitions)) { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            fields.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = row });
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, new TemplateBindingExtension(ScrollViewer.VerticalScrollBarVisibilityProperty));
            scroll.AppendChild(fields);
            Template = new ControlTemplate(typeof(RadPropertyGrid)) { VisualTree = scroll };
        }

        /// <summary>Picks the editor of each field (the field is the container it is given).</summary>
        public DataTemplateSelector EditorTemplateSelector
        {
            get => (DataTemplateSelector)GetValue(EditorTemplateSelectorProperty);
            set => SetValue(EditorTemplateSelectorProperty, value);
        }

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public bool AutoGeneratePropertyDefinitions
        {
            get => (bool)GetValue(AutoGeneratePropertyDefinitionsProperty);
            set => SetValue(AutoGeneratePropertyDefinitionsProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public PropertyDefinitionCollection PropertyDefinitions { get; }

        /// <summary>Raised when <see cref="Item"/> changes, before the definitions are generated; a handler that
        /// fills the definitions itself sets <see cref="PropertyGridItemChangedEventArgs.ShouldUpdateContent"/> to false.</summary>
        public event EventHandler<PropertyGridItemChangedEventArgs> ItemChanged;

        /// <summary>Points every definition at the current <see cref="Item"/> again.</summary>
        public void ReloadData()
        {
            foreach (var definition in PropertyDefinitions)
            {
                definition.Instance = Item;
            }
        }

        private static void OnItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (RadPropertyGrid)d;
            var args = new PropertyGridItemChangedEventArgs(e.OldValue, e.NewValue);
            grid.ItemChanged?.Invoke(grid, args);
            if (!args.ShouldUpdateContent || !grid.AutoGeneratePropertyDefinitions)
            {
                return;
            }
            grid.PropertyDefinitions.Clear();
            if (e.NewValue == null)
            {
                return;
            }
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(e.NewValue))
            {
                if (!pd.IsBrowsable) continue;
                grid.PropertyDefinitions.Add(new PropertyDefinition(new ItemPropertyInfo(pd.Name, pd.PropertyType, pd))
                {
                    Description = pd.Description,
                    GroupName = pd.Category,
                    IsReadOnly = pd.IsReadOnly,
                    Instance = e.NewValue,
                    AutoGeneratedPath = pd.Name,
                });
            }
        }
    }

    /// <summary>The item a property grid shows changed from <see cref="OldItem"/> to <see cref="NewItem"/>.</summary>
    public class PropertyGridItemChangedEventArgs : EventArgs
    {
        public PropertyGridItemChangedEventArgs(object oldItem, object newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }

        public object OldItem { get; }
        public object NewItem { get; }

        /// <summary>Whether the grid generates the definitions of the new item itself.</summary>
        public bool ShouldUpdateContent { get; set; } = true;
    }

    /// <summary>A shape of a diagram, with connectors where connections attach.</summary>
    public class RadDiagramShape : ContentControl, IShape
    {
        private readonly List<IConnection> mIncoming = new List<IConnection>();
        private readonly List<IConnection> mOutgoing = new List<IConnection>();

        public RadDiagramShape()
        {
            Connectors = new ObservableCollection<IConnector>();
            SizeChanged += (s, e) => OnSizeChanged(e.NewSize, e.PreviousSize);
        }

        public ObservableCollection<IConnector> Connectors { get; }

        public Point Position { get; set; }

        public Rect ActualBounds => new Rect(Position, new Size(ActualWidth, ActualHeight));

        public IEnumerable<IConnection> IncomingLinks => mIncoming;

        public IEnumerable<IConnection> OutgoingLinks => mOutgoing;

        internal void AddIncoming(IConnection c) { if (!mIncoming.Contains(c)) mIncoming.Add(c); }
        internal void AddOutgoing(IConnection c) { if (!mOutgoing.Contains(c)) mOutgoing.Add(c); }
        internal void RemoveLink(IConnection c) { mIncoming.Remove(c); mOutgoing.Remove(c); }

        protected virtual void OnSizeChanged(Size newSize, Size oldSize) { }
    }

    /// <summary>A connection from one shape's connector to another's.</summary>
    public class RadDiagramConnection : ContentControl, IConnection
    {
        private IShape mSource;
        private IShape mTarget;

        public IShape Source
        {
            get => mSource;
            set
            {
                (mSource as RadDiagramShape)?.RemoveLink(this);
                mSource = value;
                (mSource as RadDiagramShape)?.AddOutgoing(this);
            }
        }

        public IShape Target
        {
            get => mTarget;
            set
            {
                (mTarget as RadDiagramShape)?.RemoveLink(this);
                mTarget = value;
                (mTarget as RadDiagramShape)?.AddIncoming(this);
            }
        }

        public string SourceConnectorPosition { get; set; }
        public string TargetConnectorPosition { get; set; }

        public Point StartPoint => ConnectorPoint(mSource, SourceConnectorPosition);
        public Point EndPoint => ConnectorPoint(mTarget, TargetConnectorPosition);

        private static Point ConnectorPoint(IShape shape, string connectorName)
        {
            if (shape == null) return new Point();
            var bounds = shape.ActualBounds;
            var connector = shape.Connectors.FirstOrDefault(c => c.Name == connectorName);
            if (connector == null) return new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
            var relative = connector.CalculateRelativePosition(bounds.Size);
            return new Point(bounds.X + relative.X, bounds.Y + relative.Y);
        }
    }

    /// <summary>Walks the visual and logical tree.</summary>
    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type <typeparamref name="T"/>, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }

        /// <summary>The nearest ancestor of type <typeparamref name="T"/> in the visual tree alone, or null.</summary>
        public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (var parent = element == null ? null : VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null) return null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                var parent = VisualTreeHelper.GetParent(element);
                if (parent != null) return parent;
            }
            return LogicalTreeHelper.GetParent(element) ?? (element as FrameworkElement)?.TemplatedParent;
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>Every visual descendant of type <typeparamref name="T"/>, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null) yield break;
            int count = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(element) : 0;
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T found) yield return found;
                foreach (var descendant in child.ChildrenOfType<T>()) yield return descendant;
            }
        }
    }
}

namespace Telerik.Windows.Controls.Data.PropertyGrid
{
    public class PropertyDefinitionCollection : ObservableCollection<PropertyDefinition>
    {
        private int mSuspendCount;
        private bool mChangedWhileSuspended;

        /// <summary>Holds the change notifications back until <see cref="ResumeNotifications"/>.</summary>
        public void SuspendNotifications() => mSuspendCount++;

        /// <summary>Raises one reset for the changes made while the notifications were held back.</summary>
        public void ResumeNotifications()
        {
            if (mSuspendCount > 0 && --mSuspendCount == 0 && mChangedWhileSuspended)
            {
                mChangedWhileSuspended = false;
                OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (mSuspendCount > 0)
            {
                mChangedWhileSuspended = true;
                return;
            }
            base.OnCollectionChanged(e);
        }
    }

    /// <summary>One property shown by a property grid.</summary>
    public class PropertyDefinition : DependencyObject, INotifyPropertyChanged, ITypeDescriptorContext
    {
        private string mDisplayName;
        private PropertyDescriptor mPropertyDescriptor;

        public PropertyDefinition(ItemPropertyInfo propertyInfo) : this()
        {
            SourceProperty = propertyInfo;
            if (propertyInfo != null)
            {
                Binding = new System.Windows.Data.Binding(propertyInfo.Name);
            }
        }

        public PropertyDefinition()
        {
            NestedProperties = new PropertyDefinitionCollection();
            NestedProperties.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null) foreach (PropertyDefinition child in e.NewItems) child.ParentProperty = this;
                OnPropertyChanged(nameof(HasNestedProperties));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string DisplayName
        {
            get => mDisplayName ?? PropertyDescriptor?.DisplayName;
            set { mDisplayName = value; OnPropertyChanged(nameof(DisplayName)); }
        }

        public string Description { get; set; }
        public string GroupName { get; set; }
        public int OrderIndex { get; set; }
        public bool IsReadOnly { get; set; }
        public Visibility Visibility { get; set; } = Visibility.Visible;
        public DataTemplate EditorTemplate { get; set; }
        public ItemPropertyInfo SourceProperty { get; }
        public System.Windows.Data.BindingBase Binding { get; set; }

        public PropertyDescriptor PropertyDescriptor
        {
            get => mPropertyDescriptor ?? SourceProperty?.Descriptor as PropertyDescriptor;
            set => mPropertyDescriptor = value;
        }

        public Type PropertyType => PropertyDescriptor?.PropertyType ?? SourceProperty?.PropertyType;
        public object Instance { get; set; }

        /// <summary>The path of the property a definition was generated for.</summary>
        public string AutoGeneratedPath { get; set; }

        /// <summary>The container of the component whose property this is.</summary>
        public IContainer Container => (Instance as IComponent)?.Site?.Container;

        /// <summary>A service of the component's site.</summary>
        public object GetService(Type serviceType) => (Instance as IComponent)?.Site?.GetService(serviceType);

        /// <summary>Tells the component's change service that the property is about to change; false if it may not.</summary>
        public bool OnComponentChanging()
        {
            var changeService = GetService(typeof(System.ComponentModel.Design.IComponentChangeService)) as System.ComponentModel.Design.IComponentChangeService;
            try
            {
                changeService?.OnComponentChanging(Instance, PropertyDescriptor);
            }
            catch (System.ComponentModel.Design.CheckoutException)
            {
                return false;
            }
            return true;
        }

        /// <summary>Tells the component's change service that the property changed.</summary>
        public void OnComponentChanged()
        {
            var changeService = GetService(typeof(System.ComponentModel.Design.IComponentChangeService)) as System.ComponentModel.Design.IComponentChangeService;
            changeService?.OnComponentChanged(Instance, PropertyDescriptor, null, null);
        }

        public PropertyDefinition ParentProperty { get; set; }
        public PropertyDefinitionCollection NestedProperties { get; }
        public bool HasNestedProperties => NestedProperties.Count > 0;

        public object Value
        {
            get => Instance == null ? null : PropertyDescriptor?.GetValue(Instance);
            set
            {
                if (Instance != null && PropertyDescriptor != null && !IsReadOnly)
                {
                    // A text editor gives text: the property's converter makes the property's type of it.
                    if (value is string text && PropertyType != typeof(string) && PropertyDescriptor.Converter?.CanConvertFrom(this, typeof(string)) == true)
                    {
                        value = PropertyDescriptor.Converter.ConvertFromString(this, System.Globalization.CultureInfo.CurrentCulture, text);
                    }
                    PropertyDescriptor.SetValue(Instance, value);
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The row of a property grid that shows one <see cref="PropertyDefinition"/> (its DataContext).</summary>
    public class PropertyGridField : ContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(PropertyGridField), new PropertyMetadata(false));

        protected static readonly DependencyPropertyKey ShouldDisplayNestedPropertiesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ShouldDisplayNestedProperties), typeof(bool), typeof(PropertyGridField), new PropertyMetadata(false));

        public static readonly DependencyProperty ShouldDisplayNestedPropertiesProperty = ShouldDisplayNestedPropertiesPropertyKey.DependencyProperty;

        public PropertyGridField()
        {
            DataContextChanged += (s, e) =>
                SetValue(ShouldDisplayNestedPropertiesPropertyKey, (e.NewValue as PropertyDefinition)?.HasNestedProperties == true);
            Loaded += (s, e) => SelectEditor();
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool ShouldDisplayNestedProperties => (bool)GetValue(ShouldDisplayNestedPropertiesProperty);

        public RadPropertyGrid ParentPropertyGrid => this.ParentOfType<RadPropertyGrid>();

        /// <summary>Shows the definition in the editor the grid's selector picks, else its own, else a text box of its value.
        /// The editor is the field's content (its child, taking the definition as data context).</summary>
        private void SelectEditor()
        {
            if (!(DataContext is PropertyDefinition definition)) return;
            var grid = ParentPropertyGrid;
            Content = (grid?.EditorTemplateSelector?.SelectTemplate(definition, this) ?? definition.EditorTemplate ?? TextEditor(definition.IsReadOnly || grid?.IsReadOnly == true)).LoadContent();
        }

        private static DataTemplate TextEditor(bool isReadOnly)
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(PropertyDefinition.Value)) { Mode = System.Windows.Data.BindingMode.TwoWay, NotifyOnSourceUpdated = true });
            box.SetValue(TextBoxBase.IsReadOnlyProperty, isReadOnly);
            return new DataTemplate(typeof(PropertyDefinition)) { VisualTree = box };
        }
    }

    /// <summary>Groups property definitions by their <see cref="PropertyDefinition.GroupName"/>, in the order the groups
    /// first appear, each group a <see cref="GroupingImpl{TKey, TElement}"/> of the definitions' common type.</summary>
    public class GroupingItemsSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is IEnumerable items))
            {
                return null;
            }
            var definitions = items.OfType<PropertyDefinition>().ToList();
            Type elementType = typeof(PropertyDefinition);
            if (definitions.Count > 0)
            {
                elementType = definitions[0].GetType();
                while (!definitions.All(elementType.IsInstanceOfType))
                {
                    elementType = elementType.BaseType;
                }
            }
            Type groupType = typeof(Telerik.Windows.Data.GroupingImpl<,>).MakeGenericType(typeof(string), elementType);
            return definitions.GroupBy(d => d.GroupName)
                .Select(g => (Telerik.Windows.Data.QueryableCollectionViewGroup)Activator.CreateInstance(groupType, g.Key, g))
                .ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The part of a property grid that lays out its fields.</summary>
    public class PropertyGridPresenter : Control
    {
        public PropertyDefinitionCollection PropertyDefinitions => this.ParentOfType<RadPropertyGrid>()?.PropertyDefinitions ?? new PropertyDefinitionCollection();
    }
}

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>A named point on a shape where connections attach, at <see cref="Offset"/> from its top left.</summary>
    public class RadDiagramConnector : Control, IConnector
    {
        public Point Offset { get; set; }

        public virtual Point CalculateRelativePosition(Size shapeSize) => Offset;
    }
}

namespace Telerik.Windows.Diagrams.Core
{
    public interface IConnector
    {
        string Name { get; set; }
        Point Offset { get; set; }
        Point CalculateRelativePosition(Size shapeSize);
    }

    public interface IShape
    {
        Point Position { get; set; }
        Rect ActualBounds { get; }
        System.Collections.ObjectModel.ObservableCollection<IConnector> Connectors { get; }
        IEnumerable<IConnection> IncomingLinks { get; }
        IEnumerable<IConnection> OutgoingLinks { get; }
    }

    public interface IConnection
    {
        IShape Source { get; set; }
        IShape Target { get; set; }
        string SourceConnectorPosition { get; set; }
        string TargetConnectorPosition { get; set; }
        Point StartPoint { get; }
        Point EndPoint { get; }
        Visibility Visibility { get; set; }
    }

    /// <summary>Computes the intermediate points of a connection.</summary>
    public interface IRouter
    {
        IList<Point> GetRoutePoints(IConnection connection, bool showLastLine);
    }

    /// <summary>Extensions of sequences.</summary>
    public static class EnumerableExtensions
    {
        /// <summary>Runs <paramref name="action"/> on each item of <paramref name="source"/> in turn.</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}

namespace Telerik.Windows.Data
{
    /// <summary>The members of <see cref="EnumType"/> as items to bind a selector to.</summary>
    public class EnumDataSource : IEnumerable<EnumMemberViewModel>
    {
        public Type EnumType { get; set; }

        public IEnumerator<EnumMemberViewModel> GetEnumerator()
        {
            if (EnumType == null || !EnumType.IsEnum)
            {
                yield break;
            }
            foreach (var field in EnumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(field, typeof(BrowsableAttribute));
                if (browsable != null && !browsable.Browsable) continue;
                var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
                var displayName = (DisplayNameAttribute)Attribute.GetCustomAttribute(field, typeof(DisplayNameAttribute));
                yield return new EnumMemberViewModel(field.GetValue(null), displayName?.DisplayName ?? field.Name, description?.Description);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    }

    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(object value, string displayName, string description)
        {
            Value = value;
            DisplayName = displayName;
            Description = description;
            Name = value?.ToString();
        }

        public object Value { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
        public override string ToString() => DisplayName;
    }

    /// <summary>A group of items of a grouped collection view.</summary>
    public class QueryableCollectionViewGroup
    {
        public QueryableCollectionViewGroup(object key, IEnumerable items)
        {
            Key = key;
            Items = new ReadOnlyObservableCollection<object>(new ObservableCollection<object>(items?.Cast<object>() ?? Enumerable.Empty<object>()));
        }

        public object Key { get; }
        public object Name => Key;
        public IList<object> Items { get; }
        public int ItemCount => Items.Count;
    }

    /// <summary>A group of items of one type with a key of one type.</summary>
    public class GroupingImpl<TKey, TElement> : QueryableCollectionViewGroup
    {
        public GroupingImpl(TKey key, IEnumerable<TElement> items) : base(key, items)
        {
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public enum AutomationMode
    {
        Disabled,
        Basic,
        Advanced,
    }

    /// <summary>Whether the controls create UI Automation peers.</summary>
    public static class AutomationManager
    {
        public static AutomationMode AutomationMode { get; set; } = AutomationMode.Advanced;
    }
}

namespace Telerik.Windows.Controls.Primitives
{
    /// <summary>The panel that lays out the headers of a tab control.</summary>
    public class TabStripPanel : StackPanel
    {
    }
}

namespace Telerik.Windows.Documents.Model
{
    /// <summary>A paragraph of a rich text document.</summary>
    public class Paragraph
    {
        public string Text { get; set; }
    }
}

namespace Telerik.Windows.Documents.TextSearch
{
    /// <summary>Finds text in a document: every start index of the search text.</summary>
    public class DocumentTextSearch
    {
        private readonly string mText;

        public DocumentTextSearch(string text)
        {
            mText = text ?? string.Empty;
        }

        public IEnumerable<int> FindAll(string searchText, StringComparison comparison = StringComparison.Ordinal)
        {
            if (string.IsNullOrEmpty(searchText)) yield break;
            for (int i = mText.IndexOf(searchText, comparison); i >= 0; i = mText.IndexOf(searchText, i + 1, comparison)) yield return i;
        }
    }
}

namespace Telerik.Licensing
{
    /// <summary>Licence registration of the suite. This stand-in holds no licence and registers none.</summary>
    public static class TelerikLicensing
    {
    }
}
