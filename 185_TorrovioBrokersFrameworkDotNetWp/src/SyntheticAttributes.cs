/*
 * Computes "synthetic" attribute values for WPF objects: each public getter takes the framework
 * services and an object, writes a value through its out parameter and returns whether the object
 * was of a kind it handles. When the object is not of a handled kind, the out value keeps a
 * default: an empty string, 0 or -1. Several getters ask IFrameworkServices for child lists, the
 * parent or a named property, and GetInitialText chains the Text, content and header getters in
 * turn. The private helpers walk the child or visual tree depth-first. Hooks is a set of static
 * entry points that hand visual-tree changes and window lifecycle events to the broker returned by
 * WpfBrokerMain.GetBroker.
 */
using System.Windows;
using Torrovio.Xray;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media;
using System.Windows.Automation;

namespace Torrovio.Brokers.Framework.DotNetWpf
{
    public static partial class SyntheticAttributes
    {
        /// <summary>
        /// Display names of the synthetic attributes; each one has a Get method of the matching
        /// name below.
        /// </summary>
        public const string RealTypeName = "Real Type Name";
        public const string ChildCount = "Child Count";
        public const string ChildNames = "Child Names";
        public const string InitialText = "Initial Text";
        public const string ContentText = "Content Text";
        public const string HeaderText = "Header Text";
        public const string ImagePath = "Image Path";
        public const string ZOrder = "Z-Order";
        public const string ChildIndex = "Child Index";
        public const string Dock = "Dock";
        public const string Row = "Row";
        public const string RowSpan = "Row Span";
        public const string Column = "Column";
        public const string ColumnSpan = "Column Span";
        public const string AutomationId = "Automation Id";
        public const string HelpText = "Help Text";
        public const string LabeledBy = "Labeled By";
        public const string AccessKey = "Access Key";

        /// <summary>
        /// Every getter follows this pattern: it sets the out value to a default first, so a false
        /// return still leaves a defined value.
        /// </summary>
        public static bool GetRealTypeName(IFrameworkServices frameworkServices, object o, out object realTypeName)
        {
            realTypeName = string.Empty;

            if (o != null)
            {
                // FullName includes the namespace, so a button gives
                // "System.Windows.Controls.Button" rather than "Button".
                realTypeName = o.GetType().FullName;
                return true;
            }

            return false;
        }

        public static bool GetChildCount(IFrameworkServices frameworkServices, object o, out object childCount)
        {
            childCount = 0;

            if (o != null)
            {
                // The result of GetChildControls is cast straight to object[], so any other return
                // type throws InvalidCastException.
                childCount = ((object[])frameworkServices.GetChildControls(o)).Length;
                return true;
            }

            return false;
        }

        public static bool GetChildNames(IFrameworkServices frameworkServices, object o, out object childNames)
        {
            childNames = string.Empty;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                string names = string.Empty;

                object[] children = (object[])frameworkServices.GetChildControls(control);

                foreach (object child in children)
                {
                    // A child that is not a FrameworkElement, or has no Name, adds an empty entry;
                    // for example, children named "a", unnamed and "b" give "a;;b".
                    names += (child as FrameworkElement)?.Name + ";";
                }

                // TrimEnd strips every trailing separator, so empty names at the end disappear as
                // well: "a;;" becomes "a". With no children the result is an empty string and the
                // method still returns true.
                names = names.TrimEnd(';');

                childNames = names;
                return true;
            }

            return false;
        }
        
        public static bool GetInitialText(IFrameworkServices frameworkServices, object o, out object initialText)
        {
            initialText = string.Empty;

            // A successful read of a "Text" property wins outright, whatever value it holds; if
            // the read fails, the out value is overwritten by the next step.
            if(frameworkServices.GetPropertyValue(o, "Text", out initialText))
            {
                return true;
            }

            // GetContentText returns true for any ContentControl, even one whose content is not a
            // string, so a non-empty string is also required before content is accepted.
            if(GetContentText(frameworkServices, o, out initialText) && !string.IsNullOrEmpty(initialText as string))
            {
                return true;
            }

            // The header is the last fallback and its return value is ignored, so this method
            // returns true for any object, often with an empty string.
            GetHeaderText(frameworkServices, o, out initialText);
            return true;
        }

        public static bool GetContentText(IFrameworkServices frameworkServices, object o, out object contentText)
        {
            contentText = string.Empty;

            ContentControl control = o as ContentControl;
            if (control != null)
            {
                // A Window is a ContentControl, so its Title is reported in place of its content.
                Window window = control as Window;
                if (window != null)
                {
                    contentText = window.Title;
                    return true;
                }

                string content = control.Content as string;
                if (content != null)
                {
                    contentText = content;
                    return true;
                }
                
                // Content that is not a string, such as a panel, still counts as handled and
                // yields an empty string.
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reports a path for a Window's BitmapFrame icon; otherwise it searches the control's
        /// visual subtree for the first Image whose Source is a BitmapFrame.
        /// </summary>
        public static bool GetImagePath(IFrameworkServices frameworkServices, object o, out object imagePath)
        {
            imagePath = string.Empty;

            ContentControl control = o as ContentControl;
            if (control != null)
            {
                Window window = control as Window;
                if (window != null)
                {
                    if(window.Icon != null)
                    {
                        BitmapFrame bitmapFrame = window.Icon as BitmapFrame;
                        if(bitmapFrame != null)
                        {
                            // The decoder's ToString text is what gets reported as the path.
                            imagePath = bitmapFrame.Decoder.ToString();
                            return true;
                        }
                    }
                }

                // The first Image in depth-first, pre-order visual order is the only one checked,
                // even if a later Image has a BitmapFrame source.
                Image image = System.Linq.Enumerable.FirstOrDefault(GetVisualDescendants<Image>(control));
                if(image != null)
                {
                    if(image.Source != null)
                    {
                        BitmapFrame bitmapFrame = image.Source as BitmapFrame;
                        if(bitmapFrame != null)
                        {
                            imagePath = bitmapFrame.Decoder.ToString();
                            return true;
                        }
                    }
                }

                // True with an empty path whenever the object is a ContentControl, even if no
                // image was found.
                return true;
            }

            return false;
        }
        public static bool GetHeaderText(IFrameworkServices frameworkServices, object o, out object headerText)
        {
            headerText = string.Empty;

            // Only these two base types qualify; another type with a Header property still returns
            // false.
            if(o is HeaderedItemsControl || o is HeaderedContentControl)
            {
                return frameworkServices.GetPropertyValue(o, "Header", out headerText);
            }

            return false;
        }

        public static bool GetZOrder(IFrameworkServices frameworkServices, object o, out object zOrder)
        {
            zOrder = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                // Panel.GetZIndex gives 0 when the attached value was never set, so 0 does not
                // prove that the element sits in a panel; -1 appears only for
                // non-FrameworkElements.
                zOrder = System.Windows.Controls.Panel.GetZIndex(control);
                return true;
            }

            return false;
        }

        public static bool GetDock(IFrameworkServices frameworkServices, object o, out object dock)
        {
            dock = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                // The success value is a boxed Dock enum (Left when unset), while the failure
                // value is the int -1, so callers see different types.
                dock = System.Windows.Controls.DockPanel.GetDock(control);
                return true;
            }

            return false;
        }

        public static bool GetChildIndex(IFrameworkServices frameworkServices, object o, out object childIndex)
        {
            childIndex = -1;
            
            FrameworkElement control = o as FrameworkElement;

            if (control != null)
            { 
                // The parent from the framework services is the container searched, and the
                // immediate visual parent is the second candidate. When the control is wrapped in
                // an intermediate visual that the container holds, the wrapper's index is
                // reported.
                object parent = frameworkServices.GetParent(control);
                UIElement visualParent = VisualTreeHelper.GetParent(control) as UIElement;

                Panel parentPanel = parent as Panel;
                if (parentPanel != null)
                {
                    if (parentPanel.Children.Contains(control))
                    {
                        childIndex = parentPanel.Children.IndexOf(control);
                        return true;
                    }
                    else if (parentPanel.Children.Contains(visualParent))
                    {
                        childIndex = parentPanel.Children.IndexOf(visualParent);
                        return true;
                    }
                }

                // This step runs even after a Panel parent failed to match, although one object
                // cannot be both a Panel and an ItemsControl.
                ItemsControl parentItemsControl = parent as ItemsControl;
                if (parentItemsControl != null)
                {
                    if (parentItemsControl.Items.Contains(control))
                    {
                        childIndex = parentItemsControl.Items.IndexOf(control);
                        return true;
                    }
                    else if (parentItemsControl.Items.Contains(visualParent))
                    {
                        childIndex = parentItemsControl.Items.IndexOf(visualParent);
                        return true;
                    }
                }

                // Any FrameworkElement returns true, keeping -1 when neither container holds the
                // control or its visual parent.
                return true;
            }

            return false;
        }

        public static bool GetRow(IFrameworkServices frameworkServices, object o, out object row)
        {
            row = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {                
                // Grid's attached getters give defaults when unset (row and column 0, spans 1), so
                // these values hold for elements outside any Grid too.
                row = Grid.GetRow(control);

                return true;
            }

            return false;
        }

        public static bool GetRowSpan(IFrameworkServices frameworkServices, object o, out object rowSpan)
        {
            rowSpan = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                rowSpan = Grid.GetRowSpan(control);

                return true;
            }

            return false;
        }

        public static bool GetColumn(IFrameworkServices frameworkServices, object o, out object column)
        {
            column = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                column = Grid.GetColumn(control);

                return true;
            }

            return false;
        }

        public static bool GetColumnSpan(IFrameworkServices frameworkServices, object o, out object columnSpan)
        {
            columnSpan = -1;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                columnSpan = Grid.GetColumnSpan(control);

                return true;
            }

            return false;
        }

        public static bool GetAutomationId(IFrameworkServices frameworkServices, object o, out object automationId)
        {
            automationId = string.Empty;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                // These AutomationProperties getters return the attached values as set on the
                // element; nothing is inherited from its labels or parents.
                automationId = AutomationProperties.GetAutomationId(control);

                return true;
            }

            return false;
        }

        public static bool GetHelpText(IFrameworkServices frameworkServices, object o, out object helpText)
        {
            helpText = string.Empty;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                helpText = AutomationProperties.GetHelpText(control);

                return true;
            }

            return false;
        }

        public static bool GetLabeledBy(IFrameworkServices frameworkServices, object o, out object labeledBy)
        {
            labeledBy = string.Empty;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                // Only a FrameworkElement label contributes, and only through its Name; any other
                // label, or none, leaves an empty string with true returned.
                FrameworkElement labeledByControl = AutomationProperties.GetLabeledBy(control) as FrameworkElement;
                if(labeledByControl != null)
                {
                    labeledBy = labeledByControl.Name;
                }

                return true;
            }

            return false;
        }

        public static bool GetAccessKey(IFrameworkServices frameworkServices, object o, out object accessKey)
        {
            accessKey = string.Empty;

            FrameworkElement control = o as FrameworkElement;
            if (control != null)
            {
                accessKey = AutomationProperties.GetAccessKey(control);

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Appends every descendant in depth-first, pre-order order to the list passed in, each
        /// child before its own subtree; the recursion goes as deep as the tree. It uses the same
        /// object[] cast as GetChildCount.
        /// </summary>
        private static void GetChildControls(object control, ref System.Collections.Generic.List<object> children, IFrameworkServices frameworkServices)
        {
            object[] childControls = (object[])frameworkServices.GetChildControls(control);

            foreach (object childControl in childControls)
            {
                children.Add(childControl);

                GetChildControls(childControl, ref children, frameworkServices);
            }
        }

        /// <summary>
        /// A lazy iterator over the visual tree: each matching child is yielded before its
        /// descendants, and every level of depth adds a nested iterator. Nothing is walked until
        /// the result is enumerated, so FirstOrDefault stops at the first match.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<T> GetVisualDescendants<T>(System.Windows.Media.Visual visual) where T : System.Windows.Media.Visual
        {
            int nChildren = VisualTreeHelper.GetChildrenCount(visual);
            for (int i = 0; i < nChildren; i++)
            {
                var childVisual = VisualTreeHelper.GetChild(visual, i) as System.Windows.Media.Visual;
                if (childVisual is T)
                    yield return (T)childVisual;

                foreach (var v in GetVisualDescendants<T>(childVisual))
                    yield return v;
            }
        }
    }

    /// <summary>
    /// Static entry points for WPF events. Each call fetches the broker again and forwards the call
    /// to it. The as-cast yields null for any other broker type, and the forwarding call then
    /// throws.
    /// </summary>
    public class Hooks
    {
        private const string ClassName = "Hooks";

        public static void VisualAddVisualChildHook(object thisObject, object childObject)
        {
            WpfBrokerMain broker = WpfBrokerMain.GetBroker() as WpfBrokerMain;

            broker.AddVisualChildHandler(thisObject, childObject);
        }

        public static void VisualRemoveVisualChildHook(object thisObject, object childObject)
        {
            WpfBrokerMain broker = WpfBrokerMain.GetBroker() as WpfBrokerMain;

            broker.RemoveVisualChildHandler(thisObject, childObject);
        }

        /// <summary>
        /// The property-change hook passes its event arguments through, while the ContentRendered
        /// and Closed hooks drop theirs and pass only the window.
        /// </summary>
        public static void FrameworkElementOnPropertyChangedHook(object thisObject, object eventArgs)
        {
            WpfBrokerMain broker = WpfBrokerMain.GetBroker() as WpfBrokerMain;

            broker.OnPropertyChangedHandler(thisObject, eventArgs);
        }

        public static void WindowOnContentRenderedHook(object thisObject, object eventArgs)
        {
            WpfBrokerMain broker = WpfBrokerMain.GetBroker() as WpfBrokerMain;

            broker.WindowOnContentRenderedHandler(thisObject);
        }

        public static void WindowOnClosedHook(object thisObject, object eventArgs)
        {
            WpfBrokerMain broker = WpfBrokerMain.GetBroker() as WpfBrokerMain;

            broker.WindowOnClosedHandler(thisObject);
        }
    }


}
