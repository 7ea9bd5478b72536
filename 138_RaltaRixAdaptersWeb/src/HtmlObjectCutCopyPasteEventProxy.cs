using mshtml;

namespace RaltaRix.Adapters.Web
{
  /// <summary>
  /// Class HtmlObjectCutCopyPasteEventProxy
  /// </summary>
  public class HtmlObjectCutCopyPasteEventProxy : HtmlObjectEventProxy
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="HtmlObjectCutCopyPasteEventProxy"/> class.
    /// </summary>
    /// <param name="obj">The obj.</param>
    /// <param name="key">The key.</param>
    public HtmlObjectCutCopyPasteEventProxy(HtmlObject obj, HtmlObjectEventKey key)
      : base(obj, key)
    { }
    /// <summary>
    /// Fires the event.
    /// </summary>
    /// <param name="htmlElementEventArgs">The HTML element event args.</param>
    protected override void FireEvent(HtmlElementEventArgs htmlElementEventArgs)
    {
      // The text comes from the clipboard of the window owning the source element, in the "Text"
      // format only. If getData returns null, the event under mKey is raised with empty text.
      HtmlElement targetElement = htmlElementEventArgs.SourceElement;
      //Grab the clipboard data of the html window
      IHTMLDataTransfer clipboardData = targetElement.Window.ClipboardData;
      //Grab the data
      string dataText = System.Convert.ToString(clipboardData.getData("Text"));
      //Create the args
      CutCopyPasteEventArgs args = new CutCopyPasteEventArgs(dataText);
      //Fire the event
      mObject.FireEvent(mKey, args);
    }
  }
}
