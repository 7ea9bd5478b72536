/*
 * Computes derived "synthetic" attributes for WinForms controls that a control does not expose as
 * a plain property. Each attribute is a name constant paired with a getter that shares one shape:
 * it takes the framework services and the object, and writes the value to an out parameter. The
 * getter returns true only when a value could be produced. Getters fall back to a default value
 * (empty string or -1) whenever the object is the wrong type or has no usable parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using RaltaRix.Diagnostics;
using Torrovio.Xray;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
  /// <summary>
  /// Synthetic Attributes for WinForms
  /// </summary>
  public static class WinFormSynthetics
  {
    #region Real Type Name
    public const string RealTypeName = "Real Type Name";
    /// <summary>
    /// Uses the runtime type, so a subclass reports its own full name rather than the declared
    /// type; o must be non-null because GetType is called on it directly.
    /// </summary>
    public static bool GetRealTypeName(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = o.GetType().FullName;
      return true;
    }
    #endregion Real Type Name

    #region Underlying Type Name
    public const string UnderlyingTypeName = "Underlying Type Name";
    /// <summary>
    /// Delegates entirely to the framework services; on failure value stays the empty string and
    /// the result is false.
    /// </summary>
    public static bool GetUnderlyingTypeName(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = string.Empty;
      string name = string.Empty;
      if (frameworkServices.GetUnderlyingTypeName(o, out name))
      {
        value = name;
        return true;
      }

      return false;
    }
    #endregion Underlying Type Name

    #region LinkLabelLinks
    public const string LinkLabelLinks = "Link Label Links";
    /// <summary>
    /// A label with exactly one link reports its whole Text; otherwise each link's LinkData is
    /// appended after a semicolon, with "null" for missing data. For example, links carrying "a"
    /// and null give ";a;null". A label with zero links takes the loop branch, adds nothing, and
    /// still returns true with an empty string.
    /// </summary>
    public static bool GetLinkLabelLinks(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = string.Empty;
      if (o == null) { return false; }
      LinkLabel label = o as LinkLabel;
      if (label != null)
      {
        if (label.Links.Count == 1)
        {
          value = label.Text;
        }
        else
        {
          foreach (LinkLabel.Link link in label.Links)
          {
            if (link.LinkData == null)
            {
              value = string.Format("{0};null", value.ToString());
            }
            else
            {
              value = string.Format("{0};{1}", value.ToString(), link.LinkData.ToString());
            }
          }
        }
        return true;
      }
      return false;
    }
    #endregion LinkLabelLinks

    #region TabPage Index
    public const string TabPageIndex = "Tab Page Index";
    /// <summary>
    /// Gives the page's position within its owning TabControl's TabPages; a page that is not
    /// parented directly by a TabControl yields false and -1.
    /// </summary>
    public static bool GetTabPageIndex(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = -1;
      TabPage tabPage = o as TabPage;
      if (tabPage == null) { return false; }

      TabControl parentTabControl = tabPage.Parent as TabControl;
      if (parentTabControl == null) { return false; }

      value = parentTabControl.TabPages.IndexOf(tabPage);      
      return true;
    }
    #endregion TabPage Index

    #region Child Index
    public const string ChildIndex = "Child Index";
    /// <summary>
    /// Gives the control's position in its parent's Controls collection; false with -1 when there
    /// is no parent or the control is not found there.
    /// </summary>
    public static bool GetChildIndex(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = (int)-1;

      Control oAsControl = o as Control;
      if (oAsControl == null) { return false; }

      Control parent = oAsControl.Parent;
      if (parent == null) { return false; }

      int index = parent.Controls.IndexOf(oAsControl);

      if (index == -1) { return false; }
      value = index;

      return true;
    }
    #endregion Child Index

    #region Initial Child Index
    /// <summary>
    /// Declared only as an attribute name; no getter in this class computes it.
    /// </summary>
    public const string InitialChildIndex = "Initial Child Index";
    #endregion Initial Child Index

    #region Z-Order
    public const string ZOrder = "Z-Order";
    /// <summary>
    /// Counts the siblings that come before this control in the parent's Controls collection and
    /// whose bounds intersect it. For example, siblings [A, B, this] where only A overlaps give 1.
    /// A control with no overlapping earlier sibling gets 0.
    /// </summary>
    public static bool GetZOrder(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = (int)-1;

      Control oAsControl = o as Control;
      if (oAsControl == null) { return false; }

      // find controls above this one via Z-Order
      Control parent = oAsControl.Parent;
      if (parent == null) { return false; }

      Control.ControlCollection siblings = parent.Controls;
      if (siblings == null) { return false; }

      int ZOrderValue = 0;
      Rectangle thisRect = oAsControl.Bounds;
      for (int index = 0; index < siblings.Count; ++index)
      {
        Control sibling = siblings[index];

        // terminate once the current control is hit
        if (oAsControl == sibling)
        {
          break;
        }

        // otherwise see if the two controls overlap
        if (sibling.Bounds.IntersectsWith(thisRect))
        {
          ZOrderValue++;
        }
      }

      value = ZOrderValue;
      return true;
    }
    #endregion Z-Order

    #region Infragistics
    public const string UltraTabPageCaption = "UltraTabPage Caption";
    /// <summary>
    /// Reads the object's "Tab" property and then that tab's "Text" through the framework services.
    /// Any missing step or null value gives false with an empty string.
    /// </summary>
    public static bool GetUltraTabPageCaption(IFrameworkServices frameworkServices, object o, out object value)
    {
      value = string.Empty;

      object tab = null;
      if (!frameworkServices.GetPropertyValue(o, "Tab", out tab)) { return false; }
      if (tab == null) { return false; }

      object text = null;
      if (!frameworkServices.GetPropertyValue(tab, "Text", out text)) { return false; }
      if (text == null) { return false; }

      value = text.ToString();
      return true;
    }

    /// <summary>
    /// Same two-step lookup as the caption getter but for the tab's "Visible". It has no
    /// attribute-name constant and returns the value typed as bool; false is returned both on
    /// failure and when hidden, so callers must check the return value.
    /// </summary>
    public static bool GetUltraTabPageVisible(IFrameworkServices frameworkServices, object o, out bool visible)
    {
      visible = false;

      object tab = null;
      if (!frameworkServices.GetPropertyValue(o, "Tab", out tab)) { return false; }
      if (tab == null) { return false; }

      object vis = null;
      if (!frameworkServices.GetPropertyValue(tab, "Visible", out vis)) { return false; }
      if (vis == null) { return false; }

      visible = (bool)vis;
      return true;
    }
    #endregion Infragistics
  }
}
