/*
 * Computes synthetic attribute values for WinForms controls. These are values derived from a
 * control's type, its place among its parent's children, its link data, or a nested "Tab" object
 * read through IFrameworkServices, rather than read straight from one property. Every getter
 * except GetUltraTabPageVisible has the shape (services, object, out object) plus a success flag,
 * which matches how FrameworkBrokerBase.GetAttributeValue calls its attribute delegates with
 * itself as the services argument. Each getter sets its out value to a default before any check,
 * so a false result always comes with string.Empty, -1 or false.
 */
using System.Windows.Forms;
using Torrovio.Xray;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
	public static class WinFormSynthetics
	{
		#region Synthetic Attribute Names

		/// <summary>
		/// These are the names under which the synthetic values are published;
		/// WinformsMasterTypeAttributeDictionary uses the same constants when it lists synthetics
		/// for each control type.
		/// </summary>
		public const string RealTypeName = "Real Type Name";

		public const string UnderlyingTypeName = "Underlying Type Name";
			
		public const string LinkLabelLinks = "Link Label Links";

		public const string TabPageIndex = "Tab Page Index";

		public const string ChildIndex = "Child Index";

		public const string InitialChildIndex = "Initial Child Index";

		public const string ZOrder = "Z-Order";

		public const string UltraTabPageCaption = "UltraTabPage Caption";

		#endregion

		#region Methods to Get Synthetic Values

		/// <summary>
		/// More immediate method to get the subclass name of an object.
		/// </summary>
		/// <param name="o">The object instance</param>
		/// <param name="value">The real-most subclass name of <paramref name="o"/></param>
		/// <returns>Always true</returns>
		public static bool GetRealTypeName(IFrameworkServices frameworkServices, object o, out object value)
		{
			// The full name includes the namespace, for example System.Windows.Forms.Button.
			value = o.GetType().FullName;
			return true;
		}

        /// <summary>
        /// Gets the underlying type name of an object from the framework services.
        /// </summary>
        /// <param name="o">The object instance</param>
        /// <param name="value">The underlying type name of <paramref name="o"/></param>
        /// <returns>True if the underlying type name was found, otherwise False</returns>
        public static bool GetUnderlyingTypeName(IFrameworkServices frameworkServices, object o, out object value)
		{
			value = string.Empty;
			string realTypeName = string.Empty;
			// Defers entirely to the framework broker's implementation; value stays string.Empty
			// when the broker reports failure.
			if (frameworkServices.GetUnderlyingTypeName(o, out realTypeName))
			{
				value = realTypeName;
				return true;
			}
			return false;
		}

		public static bool GetLinkLabelLinks(IFrameworkServices frameworkServices, object o, out object value)
        {
			value = string.Empty;
			if (o == null)
			{
				return false;
			}
			LinkLabel linkLabel = o as LinkLabel;
			if (linkLabel != null)
			{
				// A label with exactly one link is reported by its whole Text rather than by that
				// link's data.
				if (linkLabel.Links.Count == 1)
				{
					value = linkLabel.Text;
				}
				else
				{
					// Each link appends ";" plus its data, so the result starts with a separator:
					// links with data "a" and null give ";a;null". With zero links the loop does
					// not run and the method still returns true with string.Empty.
					foreach (LinkLabel.Link link in linkLabel.Links)
					{
						if (link.LinkData == null)
						{
							value = $"{value};null";
						}
						else
						{
							value = $"{value};{link.LinkData}";
						}
					}
				}
				return true;
			}
			return false;
		}

		public static bool GetTabPageIndex(IFrameworkServices frameworkServices, object o, out object value)
        {
			value = -1;
			TabPage tabPage = o as TabPage;
			if (tabPage == null)
			{
				return false;
			}
			// Only a page whose parent is a TabControl has an index; a detached page or one under
			// another parent returns false.
			TabControl tabControl = tabPage.Parent as TabControl;
			if (!(tabControl == null))
			{
				value = tabControl.TabPages.IndexOf(tabPage);
				return true;
			}
			return false;
		}

		public static bool GetChildIndex(IFrameworkServices frameworkServices, object o, out object value)
		{
			value = -1;
			Control control = (o as Control);
			if (control == null)
			{
				return false;
			}
			Control parent = control.Parent;
			if (parent == null)
			{
				return false;
			}
			// IndexOf yields -1 when the parent's collection does not hold the control, and that
			// is reported as failure rather than returned as a value.
			int index = parent.Controls.IndexOf(control);
			if (index == -1)
			{
				return false;
			}
			value = index;
			return true;
		}

		public static bool GetZOrder(IFrameworkServices frameworkServices, object o, out object value)
		{
			value = -1;
			var control = o as Control;
			var controlParent = control?.Parent;
			if (controlParent == null)
			{
				return false;
			}
			var parentControls = controlParent.Controls;
			if (parentControls == null)
			{
				return false;
			}
			// Counts the siblings that come before the control in the parent's Controls collection
			// and overlap its bounds. In WinForms lower indexes are drawn on top, so the count is
			// how many overlapping controls lie above it. Example: for siblings [A, B, C] where C
			// overlaps only A, C gets 1.
			var controlOrder = 0;
			var controlBounds = control.Bounds;
			for (var i = 0; i < parentControls.Count; i++)
			{
				var siblingControl = parentControls[i];
				if (control == siblingControl)
				{
					break;
				}
				if (siblingControl.Bounds.IntersectsWith(controlBounds))
				{
					controlOrder++;
				}
			}
			value = controlOrder;
			return true;
		}

		public static bool GetUltraTabPageCaption(IFrameworkServices frameworkServices, object o, out object value)
		{
			value = string.Empty;
			object tabValue;
			// Reads the "Tab" property and then that object's "Text" through the framework
			// services, so no compile-time type is needed; a failed read or a null at either step
			// returns false.
			if (!frameworkServices.GetPropertyValue(o, "Tab", out tabValue))
			{
				return false;
			}
			if (tabValue == null)
			{
				return false;
			}
			object textValue;
			if (!frameworkServices.GetPropertyValue(tabValue, "Text", out textValue))
			{
				return false;
			}
			if (textValue == null)
			{
				return false;
			}
			value = textValue.ToString();
			return true;
		}

		/// <summary>
		/// This getter yields a typed bool, so it does not fit the out object shape the other
		/// attribute getters share.
		/// </summary>
		public static bool GetUltraTabPageVisible(IFrameworkServices frameworkServices, object o, out bool visible)
		{
			visible = false;
			object tabValue;
			if (!frameworkServices.GetPropertyValue(o, "Tab", out tabValue))
			{
				return false;
			}
			if (tabValue == null)
			{
				return false;
			}
			object visibleValue;
			if (!frameworkServices.GetPropertyValue(tabValue, "Visible", out visibleValue))
			{
				return false;
			}
			if (visibleValue == null)
			{
				return false;
			}
			// Unboxing requires the Visible property to yield a boolean.
			visible = (bool)visibleValue;
			return true;
		}

		#endregion
	}
}
