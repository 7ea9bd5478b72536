/*
 * Exposes an HTML anchor through its virtual interface. Initialize picks the anchor interface out
 * of the supplied controls before base initialization runs. Href, Name and Target then read and
 * write through that interface with mObjectId. Href is resolved to an absolute URL against the
 * document, and Value is mapped onto Href.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Web.WebBase.Targets;

[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlAnchorElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
[ToolboxItem(false), ToolboxBitmap(typeof(Link), "HyperLink.bmp")]
public class VirtualHtmlAnchorElementTarget : VirtualHtmlElementTarget, IHtmlAnchorElementTarget {
  #region IVirtualControlTarget

  public override string VirtualClassName {
    get { return ("HTMLAnchorElement"); }
  }

  /// <summary>
  /// The first IVirtualHtmlAnchorElement in the list is used. If none is present the method throws
  /// before base.Initialize, so the base is left uninitialized.
  /// </summary>
  public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container) {
    foreach (object item in virtualControls) {
      if (item is IVirtualHtmlAnchorElement) {
        mIHTMLAnchorElement = (IVirtualHtmlAnchorElement)item;
        break;
      }
    }

    if (mIHTMLAnchorElement == null) {
      throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlAnchorElement not found in virtualControls list");
    }

    base.Initialize(uri, virtualControls, container);
  }

  #endregion

  #region Members

  #region Fields

  #endregion

  #region IDisposable Members

  /// <summary>
  /// When disposing, the field is cleared and base disposal runs under SyncRoot. The finalizer path
  /// skips the lock.
  /// </summary>
  protected override void Dispose(bool disposing) {
    if (disposing) {
      lock (SyncRoot) {
        mIHTMLAnchorElement = null;
        base.Dispose(true);
      }
    } else {
      base.Dispose(false);
    }
  }

  #endregion

  #region Variables

  private IVirtualHtmlAnchorElement mIHTMLAnchorElement;

  #endregion

  #endregion

  [Browsable(false)]
  public IVirtualHtmlAnchorElement NativeAnchorElement {
    get {
      // After disposal every property that reads the native anchor throws ObjectDisposedException.
      if (IsDisposed) throw new ObjectDisposedException(GetType().Name);

      return mIHTMLAnchorElement;
    }
  }
  #region Target Interface

  public string Href {
    get {
      string href = NativeAnchorElement.GetHref(ref mObjectId);

      if (href != null) {
        Uri word = new Uri(new Uri(this.Document.Url), href);
        href = word.ToString();
      }
      return href;
    }
    set {
      // The value is sent without resolution, so setting "a.html" can read back as the absolute
      // URL.
      NativeAnchorElement.SetHref(ref this.mObjectId,value);
    }

  }

  public override string Name {
    get { return NativeAnchorElement.GetHtmlName(ref mObjectId); }
    set {
      NativeAnchorElement.SetHtmlName(ref mObjectId,value);
    }
  }

  public string Target {
    get {
      return NativeAnchorElement.GetHtmlTarget(ref mObjectId);
    }
    set {
      NativeAnchorElement.SetHtmlTarget(ref mObjectId, value);
    }
  }

  #endregion

  #region Target Methods

  #endregion

  #region Target Properties

  public override string Value{
    get {
      // A null Href becomes an empty string, and a null value is written as an empty Href.
      return this.Href ?? string.Empty;
    }
    set {
      if(value != null) {
        this.Href = value;
      } else {
        this.Href = string.Empty;
      }
    }
  }

  #endregion
}
