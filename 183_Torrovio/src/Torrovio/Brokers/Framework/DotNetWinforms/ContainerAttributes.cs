/*
 * Reads container and child facts from a live WinForms control tree and returns them as attribute
 * values under the string keys declared here. Each public getter takes the framework services
 * object and a target, writes a default into value first, and returns false when the target is
 * null, not a Control, or (for the Container* getters) rejected by IsContainer. GetContainerColor
 * folds every direct child through GetColorBit into one bit set, and GetContainerDepth recurses
 * through nested containers with GetContainerDepthInternal. Results are boxed ints for
 * GetChildCount and strings for the rest, so callers should not assume one value type.
 */
using System;
using Torrovio.Xray;

using System.Windows.Forms;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    public static class ContainerAttributes
    {
        // Control attributes
        public const string ChildCount = "Child Count";
        public const string ChildNames = "Child Names";

        // Control color bits
        // - reserved is a reserved bit for future use
        private const uint TYPE_DATA_DISPLAY = 0x00000001;
        /// <summary>
        /// Each TYPE_ constant is a distinct power of two, so OR-ing the bits of several children
        /// gives a set that shows which kinds are present without counting them. GetColorBit only
        /// ever sets one of these bits per control.
        /// </summary>
        private const uint TYPE_WEB_BROWSER = 0x00000002;
        private const uint TYPE_GRAPHICS = 0x00000004;
        private const uint TYPE_RESERVED0 = 0x00000008;
        private const uint TYPE_TEXT_BOX = 0x00000010;
        private const uint TYPE_RICH_TEXT_BOX = 0x00000020;
        private const uint TYPE_MASKED_TEXT_BOX = 0x00000040;
        private const uint TYPE_RESERVED1 = 0x00000080;
        private const uint TYPE_LABEL = 0x00000100;
        private const uint TYPE_STATUS_STRIP = 0x00000200;
        private const uint TYPE_DATE_SETTING = 0x00000400;
        private const uint TYPE_RESERVED2 = 0x00000800;
        private const uint TYPE_CHECK_BOX = 0x00001000;
        private const uint TYPE_COMBO_BOX = 0x00002000;
        private const uint TYPE_DOMAIN_UPDOWN = 0x00004000;
        private const uint TYPE_LIST_BOX = 0x00008000;
        private const uint TYPE_RADIO_BUTTON = 0x00010000;
        private const uint TYPE_NUMERIC_UPDOWN = 0x00020000;
        private const uint TYPE_TREE_VIEW = 0x00040000;
        private const uint TYPE_TRACK_BAR = 0x00080000;
        private const uint TYPE_MENU = 0x00100000;
        private const uint TYPE_BUTTON = 0x00200000;
        private const uint TYPE_LINKLABEL = 0x00400000;
        private const uint TYPE_TOOLSTRIP = 0x00800000;
        private const uint TYPE_PANEL = 0x01000000;
        private const uint TYPE_GROUP_BOX = 0x02000000;
        private const uint TYPE_TAB_CONTROL = 0x04000000;
        private const uint TYPE_SPLITTER = 0x08000000;
        private const uint TYPE_PANEL_LAYOUT = 0x10000000;
        private const uint TYPE_RESERVED3 = 0x20000000;
        private const uint TYPE_USER_CONTROL = 0x40000000;
        private const uint TYPE_CONTROL = 0x80000000;

        // Container attributes
        public const string ContainerColor = "Container Color";
        /// <summary>
        /// These keys name container-level attributes. Their getters return false unless
        /// frameworkServices.IsContainer accepts the target.
        /// </summary>
        public const string ContainerRealTypeNames = "Container RealTypeNames";
        public const string ContainerDepth = "Container Depth";
        public const string ContainerFirstControlText = "Container First Control Text";


        /// <summary>
        /// frameworkServices is not used here; only the direct children are counted, not the whole
        /// subtree.
        /// </summary>
        public static bool GetChildCount(IFrameworkServices frameworkServices, object o, out Object value)
        {
            // A non-Control target still leaves a boxed 0 in value, so callers must check the
            // return value rather than the count.
            value = 0;

            Control c = o as Control;
            if (c == null)
                return false;

            value = c.Controls.Count;
            return true;
        }


        /// <summary>
        /// Joins the Name of each direct child in collection order, putting a space before every
        /// name. For example, children named "ok" and "cancel" give " ok cancel", children with
        /// empty names add bare spaces, and a control with no children gives an empty string.
        /// </summary>
        public static bool GetChildNames(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = string.Empty;

            Control c = o as Control;
            if (c == null)
                return false;

            string names = string.Empty;
            foreach (Control child in c.Controls)
            {
                names = names + " " + child.Name;
            }
            value = names;
            return true;
        }


        /// <summary>
        /// Gets color bit
        /// </summary>
        /// <param name="control">The control this color bit should be calculated for, i.e. GetColorBit(textbox1) </param>
        /// <returns></returns>
        private static UInt32 GetColorBit(Control control)
        {
            // Starts from zero and sets exactly one bit: the if/else chain stops at the first
            // matching type, so the order of the tests decides the result for subclasses.
            UInt32 colorBits = 0;

            // LinkLabel derives from Label, so it is excluded here and left to reach its own
            // TYPE_LINKLABEL branch further down.
            if (control is Label && !(control is LinkLabel))
            {
                colorBits |= TYPE_LABEL;
            }
            else if (control is TextBox)
            {
                colorBits |= TYPE_TEXT_BOX;
            }
            else if (control is RichTextBox)
            {
                colorBits |= TYPE_RICH_TEXT_BOX;
            }
            else if (control is MaskedTextBox)
            {
                colorBits |= TYPE_MASKED_TEXT_BOX;
            }
            else if (control is ComboBox)
            {
                colorBits |= TYPE_COMBO_BOX;
            }
            else if (control is StatusStrip)
            {
                colorBits |= TYPE_STATUS_STRIP;
            }
            else if (control is DataGridView)
            {
                colorBits |= TYPE_DATA_DISPLAY;
            }
            else if (control is TreeView)
            {
                colorBits |= TYPE_TREE_VIEW;
            }
            else if (control is CheckBox || control is CheckedListBox)
            {
                // CheckedListBox derives from ListBox, and this test comes before the ListBox
                // test, so checked lists count as check boxes and not as list boxes.
                colorBits |= TYPE_CHECK_BOX;
            }
            else if (control is ListBox || control is ListView)
            {
                colorBits |= TYPE_LIST_BOX;
            }
            else if (control is RadioButton)
            {
                colorBits |= TYPE_RADIO_BUTTON;
            }
            else if (control is DateTimePicker || control is MonthCalendar)
            {
                colorBits |= TYPE_DATE_SETTING;
            }
            else if (control is DomainUpDown)
            {
                colorBits |= TYPE_DOMAIN_UPDOWN;
            }
            else if (control is NumericUpDown)
            {
                colorBits |= TYPE_NUMERIC_UPDOWN;
            }
            else if (control is TrackBar)
            {
                colorBits |= TYPE_TRACK_BAR;
            }
            else if (control is Button)
            {
                colorBits |= TYPE_BUTTON;
            }
            else if (control is MenuStrip || control is ContextMenuStrip)
            {
                colorBits |= TYPE_MENU;
            }
            else if (control is LinkLabel)
            {
                colorBits |= TYPE_LINKLABEL;
            }
            else if (control is ToolStrip)
            {
                // StatusStrip, MenuStrip and ContextMenuStrip all derive from ToolStrip and are
                // tested earlier, so only the remaining ToolStrip types reach TYPE_TOOLSTRIP.
                colorBits |= TYPE_TOOLSTRIP;
            }
            else if (control is Panel && !(control is TableLayoutPanel || control is FlowLayoutPanel))
            {
                // TableLayoutPanel and FlowLayoutPanel derive from Panel, so they are excluded
                // here and mapped to TYPE_PANEL_LAYOUT below.
                colorBits |= TYPE_PANEL;
            }
            else if (control is GroupBox)
            {
                colorBits |= TYPE_GROUP_BOX;
            }
            else if (control is TabControl)
            {
                colorBits |= TYPE_TAB_CONTROL;
            }
            else if (control is Splitter || control is SplitContainer)
            {
                colorBits |= TYPE_SPLITTER;
            }
            else if (control is TableLayoutPanel || control is FlowLayoutPanel)
            {
                colorBits |= TYPE_PANEL_LAYOUT;
            }
            else if (control is UserControl)
            {
                colorBits |= TYPE_USER_CONTROL;
            }
            else if (control is WebBrowserBase)
            {
                colorBits |= TYPE_WEB_BROWSER;
            }
            else if (control is PictureBox)
            {
                colorBits |= TYPE_GRAPHICS;
            }
            else
            {
                // Fall back onto TYPE_CONTROL
                colorBits |= TYPE_CONTROL;
            }

            // Any control that matches none of the tests, including a Form or a plain Control,
            // gets the TYPE_CONTROL high bit.
            return colorBits;
        }

        /// <summary>
        /// Gets Container Color
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the container color</param>
        /// <returns></returns>
        public static bool GetContainerColor(IFrameworkServices frameworkServices, object o, out Object value)
        {
            // On every failure path the out value is an empty string, not a number.
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control thisControl = o as Control;

            UInt32 containerColor = 0;
            // Only direct children count, not grandchildren. A TextBox and a Button give 0x10 |
            // 0x200000 = 2097168, and two TextBoxes give the same 16 as one because OR ignores
            // duplicates.
            for (int i = 0; i < thisControl.Controls.Count; i++)
            {
                Control c = thisControl.Controls[i];
                containerColor |= GetColorBit(c);
            }

            // The bit set is returned as its decimal text, so a container with no children yields
            // "0".
            value = containerColor.ToString();
            return true;
        }

        /// <summary>
        /// Gets the container real type names
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the container's real type names</param>
        /// <returns></returns>
        public static bool GetContainerRealTypeNames(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = string.Empty;

            if (null == o)
            {
                return false;
            }

            if (!frameworkServices.IsContainer(o))
            {
                return false;
            }

            // The dictionary maps a runtime type to the type name it supports. Comparing the two
            // shows which children are subclasses rather than supported types used as they are.
            TypeAttributeDictionary manager = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices);

            Control thisControl = o as Control;

            for (int i = 0; i < thisControl.Controls.Count; i++)
            {
                Control c = thisControl.Controls[i];

                // Only direct children that are themselves containers are checked, and
                // non-container children are skipped even if their type is unsupported.
                if (frameworkServices.IsContainer(c))
                {
                    Type type = c.GetType();
                    string controlType = type.FullName;
                    string supportedKey = manager.GetSupportedTypeName(type);

                    if (!supportedKey.Equals(controlType))
                    {
                        // Prepending reverses collection order and leaves a trailing space.
                        // Children A then B give "A " and then "B A ", and if every child matches
                        // its supported name the result stays empty while the method still returns
                        // true.
                        value = controlType + " " + value;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the deepest container nesting below control, counting from the depth it was
        /// given. Only container children raise the depth or are descended into, so a container
        /// holding a container that holds another container returns 2 when started at 0.
        /// </summary>
        private static int GetContainerDepthInternal(IFrameworkServices frameworkServices, Control control, int depth)
        {
            int maxDepth = depth;

            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control c = control.Controls[i];

                if (frameworkServices.IsContainer(c))
                {
                    // Each level adds one, and the recursion goes as deep as containers are nested
                    // in the control tree.
                    int newDepth = GetContainerDepthInternal(frameworkServices, c, depth + 1);

                    if (newDepth > maxDepth)
                        maxDepth = newDepth;
                }
            }

            return maxDepth;
        }

        /// <summary>
        /// Gets the container depth
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the container depth</param>
        /// <returns></returns>
        public static bool GetContainerDepth(IFrameworkServices frameworkServices, object o, out Object value)
        {
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control c = o as Control;

            // Starting at 0 means a container with no container children reports a depth of "0".
            int depth = GetContainerDepthInternal(frameworkServices, c, 0);
            value = depth.ToString();

            return true;
        }

        /// <summary>
        /// Gets the container first control
        /// </summary>
        /// <param name="frameworkServices">frameworkServices</param>
        /// <param name="o">control on which operation is to be performed</param>
        /// <param name="value">out parameter value is set based on the container as first control</param>
        /// <returns></returns>
        public static bool GetContainerFirstControlText(IFrameworkServices frameworkServices, object o, out Object value)
        {
            // An empty container, or one where no child passes the position test, still returns
            // true with an empty string.
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control c = o as Control;

            if (c.Controls.Count > 0)
            {
                //calculating the Top and Left values for the first control.
                int left = c.Width;
                // The search starts from the container's own size, so a child whose Left exceeds
                // Width or whose Top exceeds Height is never chosen.
                int top = c.Height;
                foreach (Control Child in c.Controls)
                {
                    // A child replaces the current pick only if it is at or up-left of it on both
                    // axes, and a later child at the same spot wins. For example, children at
                    // (10,50) and then (40,5): the first is picked, and the second fails because
                    // 40 > 10, so the result is not always the topmost child.
                    if ((Child.Left <= left) && (Child.Top <= top))
                    {
                        value = Child.Text;
                        left = Child.Left;
                        top = Child.Top;

                    }

                }

            }
            return true;
        }
    }
}
