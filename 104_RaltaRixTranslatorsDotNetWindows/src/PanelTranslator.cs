/*
 * Exposes a Windows Forms Panel to remote callers as IVirtualScrollablePanel, covering scroll
 * position, limits, the visible client area and line-based scrolling. Each call resolves the Panel
 * from the ObjectUri id through the broker and works on its VerticalScroll or HorizontalScroll
 * properties. The four Scroll* methods move by SmallChange steps, clamp to the bar's limit and
 * apply the result through AutoScrollPosition, keeping the other axis where it is. Supports gates
 * the two type-name methods, which return empty strings for other objects.
 */
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class PanelTranslator:
  BaseControlTranslator,
  IVirtualScrollablePanel
{
  #region Fields (0)

  #endregion Fields

  #region Constructors (1)

  public PanelTranslator(
    CVirtualBroker virtualBroker, 
    IInvokeManagementService invokeManagementService) 
    :
      base(virtualBroker, invokeManagementService)
  {
   
  }

  #endregion Constructors

  #region Methods (12)

    // Public Methods (12) 

  public override bool Supports(object o)
  {
    // Any Panel, including its subclasses, is supported; null and other controls are not.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.Panel)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualScrollablePanel,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualScrollablePanel, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }

    //method : SetScrollPosition
    public void SetScrollPosition(
      ref ObjectUri o,
      ScrollOrientation nOrientation,
      int nPostion)
    {
	    // The orientation picks the bar. Any value other than Vertical is treated as horizontal.
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);
	
	    if (nOrientation == ScrollOrientation.Vertical)
	    {
            // set the position of the vertical scroll
            veraPanel.VerticalScroll.Value = nPostion;
	    }
	    else
	    {
              veraPanel.HorizontalScroll.Value = nPostion;
	    }
    }
    /// <summary>
    /// Reads the bar's current Value, using the same orientation rule as SetScrollPosition.
    /// </summary>
    public int GetScrollPosition(ref ObjectUri o, ScrollOrientation nOrientation)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    if (nOrientation == ScrollOrientation.Vertical)
	    {
            return veraPanel.VerticalScroll.Value;
	    }
	    else
	    {
            return veraPanel.HorizontalScroll.Value;
	    }

    }

    /// <summary>
    /// Returns the panel's ClientRectangle, the area inside its borders, as the visible region.
    /// </summary>
    public System.Drawing.Rectangle GetVisiblePanelRectangle(ref ObjectUri mObjectId)
    {
	    var veraPanel = (Broker.GetObjectFromId(mObjectId.Id) as System.Windows.Forms.Panel);
	    return veraPanel.ClientRectangle;

    }
 
    /// <summary>
    /// The target is the current value plus nLines steps of SmallChange, capped at Maximum. For
    /// example, Value 20, SmallChange 10 and nLines 3 give 50; with Maximum 40 the result is 40.
    /// </summary>
    public void ScrollDown(ref ObjectUri o, int nLines)
    { 
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    int currstepvalue = veraPanel.VerticalScroll.SmallChange;
	    int maxScrollValue = veraPanel.VerticalScroll.Maximum;

	    int nextscrollpos = veraPanel.VerticalScroll.Value + (nLines * currstepvalue);

	    nextscrollpos = nextscrollpos >= maxScrollValue ? maxScrollValue : nextscrollpos;
	    System.Drawing.Point newScroll = new System.Drawing.Point(veraPanel.HorizontalScroll.Value, nextscrollpos);
  	    // The point keeps the current horizontal value, so only the vertical position moves.
  	    veraPanel.AutoScrollPosition = newScroll;
    }

    /// <summary>
    /// The target is the current value minus nLines steps, floored at Minimum. For example, Value
    /// 20, SmallChange 10 and nLines 5 give -30, which Minimum 0 raises to 0.
    /// </summary>
    public void ScrollUp(ref ObjectUri o, int nLines)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    int currstepvalue = veraPanel.VerticalScroll.SmallChange;
	    int minScrollValue = veraPanel.VerticalScroll.Minimum;

	    int nextscrollpos = veraPanel.VerticalScroll.Value - (nLines * currstepvalue);

	    nextscrollpos = nextscrollpos <= minScrollValue ? minScrollValue : nextscrollpos;
	    System.Drawing.Point newScroll = new System.Drawing.Point(veraPanel.HorizontalScroll.Value, nextscrollpos);
       veraPanel.AutoScrollPosition = newScroll;

    }

    /// <summary>
    /// Same stepping and capping as ScrollDown, but on the horizontal bar. The vertical value is
    /// carried into the new point unchanged.
    /// </summary>
    public void ScrollRight(ref ObjectUri o, int nLines)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    int currstepvalue = veraPanel.HorizontalScroll.SmallChange;
	    int maxScrollValue = veraPanel.HorizontalScroll.Maximum;

	    int nextscrollpos = veraPanel.HorizontalScroll.Value + (nLines * currstepvalue);

	    nextscrollpos = nextscrollpos >= maxScrollValue ? maxScrollValue : nextscrollpos;
	    System.Drawing.Point newScroll = new System.Drawing.Point(nextscrollpos, veraPanel.VerticalScroll.Value);
        veraPanel.AutoScrollPosition = newScroll;
    }

    /// <summary>
    /// Same stepping and flooring as ScrollUp, but on the horizontal bar. The vertical value stays
    /// as it is.
    /// </summary>
    public void ScrollLeft(ref ObjectUri o, int nLines)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    int currstepvalue = veraPanel.HorizontalScroll.SmallChange;
	    int minScrollValue = veraPanel.HorizontalScroll.Minimum;

	    int nextscrollpos = veraPanel.HorizontalScroll.Value - (nLines * currstepvalue);

	    nextscrollpos = nextscrollpos <= minScrollValue ? minScrollValue : nextscrollpos;
	    System.Drawing.Point newScroll = new System.Drawing.Point(nextscrollpos, veraPanel.VerticalScroll.Value);
        veraPanel.AutoScrollPosition = newScroll;
    }

    /// <summary>
    /// Any orientation other than Vertical returns the horizontal bar's limit.
    /// </summary>
    public int GetScrollMaximum(ref ObjectUri o, ScrollOrientation nOrientation)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    if (nOrientation == ScrollOrientation.Vertical)
	    {
            return veraPanel.VerticalScroll.Maximum;
	    }
	    else
	    {
            return veraPanel.HorizontalScroll.Maximum;
	    }

    }

    /// <summary>
    /// Mirrors GetScrollMaximum for the lower limit of the chosen bar.
    /// </summary>
    public int GetScrollMinimum(ref ObjectUri o, ScrollOrientation nOrientation)
    {
	    var veraPanel = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Panel);

	    if (nOrientation == ScrollOrientation.Vertical)
	    {
            return veraPanel.VerticalScroll.Minimum;
	    }
	    else
	    {
            return veraPanel.HorizontalScroll.Minimum;
	    }

    }

  #endregion Methods
}
