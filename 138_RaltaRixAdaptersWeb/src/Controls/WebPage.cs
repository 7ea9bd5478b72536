using System;
using System.ComponentModel;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls {
  /// <summary>
  /// A control of a web page: it attaches to an <see cref="HtmlDocument"/> and holds the controls of
  /// the page's elements. A global web page is matched to the documents of every browser and frame.
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class WebPage : WebBaseControl {

    /// <summary>
    /// Identifies the loaded event (fired when the page's document has loaded).
    /// </summary>
    [EventName("Loaded")]
    protected readonly static object LoadedEvent = new object();

    private bool mIsGlobal;

    /// <summary>
    /// Occurs when the page's document has loaded.
    /// </summary>
    public event EventHandler Loaded {
      add { this.AddEventHandler(WebPage.LoadedEvent, value); }
      remove { this.RemoveEventHandler(WebPage.LoadedEvent, value); }
    }

    /// <summary>
    /// Gets or sets whether the page is global: matched to the documents of every browser (and of
    /// their frames) instead of the one document of its parent.
    /// </summary>
    [DefaultValue(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public bool IsGlobal {
      get { return mIsGlobal; }
      set { mIsGlobal = value; }
    }

    /// <summary>
    /// Gets the document the page is attached to, or null.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Never)]
    protected HtmlDocument Document {
      get { return Target as HtmlDocument; }
    }

    /// <summary>
    /// The process hosting the document.
    /// </summary>
    protected override RaltaRix.Adapters.Windows.IWindowsProcess Process {
      get {
        HtmlDocument document = Document;
        return document != null ? document.Process : null;
      }
    }

    /// <summary>
    /// Web pages attach to documents.
    /// </summary>
    protected override Type GetAllowedTargetType() {
      return typeof(HtmlDocument);
    }

    /// <summary>
    /// Raises the <see cref="Loaded"/> event.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Framework)]
    public void FireLoadedEvent() {
      FireEventAsynchronously(WebPage.LoadedEvent, EventArgs.Empty);
    }
  }
}
