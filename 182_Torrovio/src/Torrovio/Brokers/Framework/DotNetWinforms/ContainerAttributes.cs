/*
 * Computes named attributes of a WinForms container from its child controls. Every getter has the
 * same shape: it takes the framework services and an object, and returns false when the object
 * does not qualify. Otherwise it puts the result in value and returns true. The standard getters
 * need only that the object is a Control, while the non-API getters first require
 * frameworkServices.IsContainer to accept it. Container Color ORs one type bit per direct child
 * into a mask, Container Depth recurses through nested containers, and Container RealTypeNames and
 * First Control Text scan the direct children once. No state is kept between calls, so every
 * getter recomputes from the live control tree.
 */
using System;
using System.Windows.Forms;

using Torrovio.Xray;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    static public class ContainerAttributes
    {
        #region Container Attribute Names

        public const string ChildCount = "Child Count";
        public const string ChildNames = "Child Names";

        //Control bit indexes
        private const uint TYPE_DATA_DISPLAY = 1;		        /* DATA_GRID or DATA_GRID_VIEW */
        private const uint TYPE_WEB_BROWSER = 2;		        /* WEB_BROWSER */
        private const uint TYPE_GRAPHICS = 4;		            /* PICTURE_BOX */
        /// <summary>
        /// The reserved values 8, 128, 2048 and 536870912 are never produced by GetColorBit, so
        /// those bits always stay zero in a Container Color mask.
        /// </summary>
        private const uint TYPE_RESERVED0 = 8;		        /* N/A */
        private const uint TYPE_TEXT_BOX = 16;		        /* TEXT_BOX */
        private const uint TYPE_RICH_TEXT_BOX = 32;	        /* RICH_TEXT_BOX */
        private const uint TYPE_MASKED_TEXT_BOX = 64;	        /* MASKED_TEXT_BOX */
        private const uint TYPE_RESERVED1 = 128;		        /* N/A */
        private const uint TYPE_LABEL = 256;		            /* LABEL */
        private const uint TYPE_STATUS_STRIP = 512;	        /* STATUSBAR or STATUS_STRIP */
        private const uint TYPE_DATE_SETTING = 1024;	        /* DATE_TIME_PICKER or MONTH_CALENDAR */
        private const uint TYPE_RESERVED2 = 2048;		        /* N_A */
        private const uint TYPE_CHECK_BOX = 4096;		        /* CHECK_BOX or CHECK_LIST_BOX */
        private const uint TYPE_COMBO_BOX = 8192;		        /* COMBO_BOX */
        private const uint TYPE_DOMAIN_UPDOWN = 16384;	    /* DOMAIN_UP_DOWN */
        private const uint TYPE_LIST_BOX = 32768;	            /* LIST_BOX or LIST_VIEW */
        private const uint TYPE_RADIO_BUTTON = 65536;	        /* RADIO_BUTTON */
        private const uint TYPE_NUMERIC_UPDOWN = 131072;	    /* NUMERIC_UP_DOWN */
        private const uint TYPE_TREE_VIEW = 262144;	        /* TREE_VIEW */
        private const uint TYPE_TRACK_BAR = 524288;	        /* TRACK_BAR */
        private const uint TYPE_MENU = 1048576;		        /* MENU_STRIP or CONTEXT_MENU_STRIP */
        private const uint TYPE_BUTTON = 2097152;	            /* BUTTON */
        private const uint TYPE_LINKLABEL = 4194304;	        /* LINK_LABEL */
        private const uint TYPE_TOOLSTRIP = 8388608;	        /* TOOLSTRIP or TOOLBAR */
        private const uint TYPE_PANEL = 16777216;	            /* PANEL */
        private const uint TYPE_GROUP_BOX = 33554432;	        /* GROUP_BOX */
        private const uint TYPE_TAB_CONTROL = 67108864;	    /* TAB_CONTROL */
        private const uint TYPE_SPLITTER = 134217728;	        /* SPLITTER or SPLIT_CONTAINTER */
        private const uint TYPE_PANEL_LAYOUT = 268435456;     /* TABLE_LAYOUT or FLOW_LAYOUT */
        private const uint TYPE_RESERVED3 = 536870912;	    /* N/A */
        private const uint TYPE_USER_CONTROL = 1073741824;	/* USER_CONTROL */
        /// <summary>
        /// 2147483648 is bit 31 and exceeds int.MaxValue, which is why these constants are uint;
        /// this bit marks any child matched by none of the listed types.
        /// </summary>
        private const uint TYPE_CONTROL = 2147483648;	        /* CONTROL */

        #region Non-API Attributes

        /// <summary>
        /// These four attributes are computed only for objects that frameworkServices.IsContainer
        /// accepts, unlike ChildCount and ChildNames, which accept any Control.
        /// </summary>
        public const string ContainerColor = "Container Color";
        public const string ContainerRealTypeNames = "Container RealTypeNames";
        public const string ContainerDepth = "Container Depth";
        public const string ContainerFirstControlText = "Container First Control Text";

        #endregion //Non-API Attributes

        #endregion //Container Attribute Names

        #region Get Standard Container Attributes

        //ChildCount

        static public bool GetChildCount(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            // The value is 0 on the failure path too, so callers always receive a number even when
            // false is returned.
            value = 0;

            Control control = o as Control;

            if (control == null)
                return false;

            // Only direct children are counted; controls nested inside them are not included.
            value = control.Controls.Count;
            return true;
        }

        //ChildNames

        static public bool GetChildNames(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            Control control = o as Control;

            if (control == null)
                return false;

            // Each name is prefixed with a space, so children named ok and cancel yield " ok
            // cancel" with a leading space. An empty Controls collection yields an empty string
            // while still returning true.
            string names = string.Empty;
            foreach (Control c in control.Controls)
            {
                names = names + " " + c.Name;
            }

            value = names;

            return true;
        }

        #endregion //Get Standard Container Attributes

        #region Get Non-API Attributes

        /// <summary>
        /// Maps one child to exactly one type bit, and the first matching branch wins. LinkLabel
        /// derives from Label, and TableLayoutPanel and FlowLayoutPanel derive from Panel, so they
        /// are excluded from the earlier tests to reach their own bits. CheckedListBox derives from
        /// ListBox and is caught by the CheckBox test first. Anything unmatched, including a plain
        /// Control, gets TYPE_CONTROL.
        /// </summary>
        static private UInt32 GetColorBit(Control control)
        {
            UInt32 ctlcolor = (UInt32)0;
            if (control is Label && !(control is LinkLabel)) // Labels does not have a Type Enum so this must be done first.
                ctlcolor |= TYPE_LABEL;
            else if (control is TextBox)
                ctlcolor |= TYPE_TEXT_BOX;
            else if (control is RichTextBox) 
                ctlcolor |= TYPE_RICH_TEXT_BOX;
            else if (control is MaskedTextBox)
                ctlcolor |= TYPE_MASKED_TEXT_BOX;
            else if (control is ComboBox) 
                ctlcolor |= TYPE_COMBO_BOX;
            else if (control is StatusBar || control is StatusStrip)
                ctlcolor |= TYPE_STATUS_STRIP;
            else if (control is DataGrid || control is DataGridView)
                ctlcolor |= TYPE_DATA_DISPLAY;
            else if (control is TreeView)
                ctlcolor |= TYPE_TREE_VIEW;
            else if (control is CheckBox || control is CheckedListBox)
                ctlcolor |= TYPE_CHECK_BOX;
            else if (control is ListBox || control is ListView)
                ctlcolor |= TYPE_LIST_BOX;
            else if (control is RadioButton) 
                ctlcolor |= TYPE_RADIO_BUTTON;
            else if (control is DateTimePicker || control is MonthCalendar)
                ctlcolor |= TYPE_DATE_SETTING;
            else if (control is DomainUpDown)
                ctlcolor |= TYPE_DOMAIN_UPDOWN;
            else if (control is NumericUpDown)
                ctlcolor |= TYPE_NUMERIC_UPDOWN;
            else if (control is TrackBar) 
                ctlcolor |= TYPE_TRACK_BAR;
            else if (control is Button) 
                ctlcolor |= TYPE_BUTTON;
            else if (control is MenuStrip || control is ContextMenuStrip)
                ctlcolor |= TYPE_MENU;
            else if (control is LinkLabel) 
                ctlcolor |= TYPE_LINKLABEL;
            else if (control is ToolBar || control is ToolStrip) 
                ctlcolor |= TYPE_TOOLSTRIP;
            else if (control is Panel && !(control is TableLayoutPanel || control is FlowLayoutPanel)) 
                ctlcolor |= TYPE_PANEL;
            else if (control is GroupBox) 
                ctlcolor |= TYPE_GROUP_BOX;
            else if (control is TabControl) 
                ctlcolor |= TYPE_TAB_CONTROL;
            else if (control is Splitter || control is SplitContainer) 
                ctlcolor |= TYPE_SPLITTER;
            else if (control is TableLayoutPanel || control is FlowLayoutPanel) 
                ctlcolor |= TYPE_PANEL_LAYOUT;
            else if (control is UserControl) 
                ctlcolor |= TYPE_USER_CONTROL;
            else if (control is WebBrowserBase)
                ctlcolor |= TYPE_WEB_BROWSER;
            else if (control is PictureBox)
                ctlcolor |= TYPE_GRAPHICS;
            else
                ctlcolor |= TYPE_CONTROL;
            // Exactly one bit is set, since ctlcolor starts at 0 and a single branch runs.
            return ctlcolor;
        }

        /// <summary>
        /// For a container holding a Button and two TextBoxes, the mask is 2097152 | 16 = 2097168
        /// and value becomes the string "2097168". Duplicate types set the same bit, so the mask
        /// records which types are present, not how many. With no children the result is "0".
        /// </summary>
        static public bool GetContainerColor(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control control = o as Control;

            UInt32 color = (UInt32)0;
            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control childControl = control.Controls[i];
                color |= GetColorBit(childControl);
            }

            value = color.ToString();
            return true;
        }

        /// <summary>
        /// Collects the full type names of direct child containers whose FullName differs from the
        /// name the unified type attribute dictionary reports as supported for that type.
        /// </summary>
        static public bool GetContainerRealTypeNames(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control control = o as Control;

            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control childControl = control.Controls[i];
                // Only child containers are considered, and the scan does not recurse, so
                // grandchildren are ignored.
                if (frameworkServices.IsContainer(childControl))
                {
                    var childType = childControl.GetType();
                    string realType = childType.FullName;
                    string typeName = UnifiedTypeAttributeDictionary.GetTypeAttributeDictionary(frameworkServices).GetSupportedTypeName(childType);
                    if (!typeName.Equals(realType))
                    {
                        // Each match is prepended, so names appear in reverse child order,
                        // separated by single spaces with one trailing space: mismatched children
                        // A then B give "B A ". If no child qualifies, value stays empty and true
                        // is still returned.
                        value = string.Format("{0} {1}", realType, value);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the deepest level reached by descending only through children that IsContainer
        /// accepts. The depth parameter is the level of control itself, and each child container
        /// adds one. Non-container children are not descended into, even if they hold controls.
        /// </summary>
        static private int GetContainerDepthInternal(IFrameworkServices frameworkServices, Control control, int depth)
        {
            int maxdepth = depth;

            for (int i = 0; i < control.Controls.Count; i++)
            {
                Control childControl = control.Controls[i];
                if (frameworkServices.IsContainer(childControl))
                {
                    int childdepth = GetContainerDepthInternal(frameworkServices, childControl, depth + 1);
                    if (childdepth > maxdepth)
                    {
                        maxdepth = childdepth;
                    }
                }
            }

            return maxdepth;
        }

        static public bool GetContainerDepth(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control control = o as Control;

            // Starting at 0, a form containing a Panel that contains a GroupBox, both accepted as
            // containers, yields "2". A container with no child containers yields "0".
            int maxdepth = GetContainerDepthInternal(frameworkServices, control, 0);

            value = maxdepth.ToString();
            return true;
        }

        /// <summary>
        /// Scans children in collection order and takes the Text of each one whose Left and Top are
        /// both no greater than the current best point, which starts at the container's own Width
        /// and Height.
        /// </summary>
        static public bool GetContainerFirstControlText(IFrameworkServices frameworkServices, Object o, out Object value)
        {
            value = string.Empty;

            if (o == null)
                return false;

            if (!frameworkServices.IsContainer(o))
                return false;

            Control control = o as Control;

            // With no children, value stays empty and the method still returns true.
            if (control.Controls.Count > 0)
            {
                int x = control.Width;
                int y = control.Height;

                for (int i = 0; i < control.Controls.Count; i++)
                {
                    Control childctrl = control.Controls[i];

                    // Both coordinates must be <= the current point, and ties count, so a later
                    // child at the same position replaces an earlier one. In a 300x200 container
                    // with children at (10,50), (40,20) and (5,30), the first matches and moves
                    // the point to (10,50). The second fails because 40 > 10, and the third
                    // matches, so its text is returned. A child starting beyond the container's
                    // size is never chosen.
                    if (childctrl.Left <= x && childctrl.Top <= y)
                    {
                        value = childctrl.Text;
                        x = childctrl.Left;
                        y = childctrl.Top;
                    }
                }
            }

            return true;
        }
		#endregion //Get Non-API Attributes
    }
}
