/*
 * Models an HTML area element. Its Rectangle comes from the base element and is shifted by the
 * position of the parent map, when the parent is one.
 */
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Design;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase.Targets;

public class VirtualHtmlAreaElementTarget : VirtualHtmlElementTarget, IHtmlAreaElementTarget {
  #region IVirtualControlTarget

  public override string VirtualClassName {
    get { return ("HTMLAreaElement"); }
  }

  #endregion

  #region Variables

  private IHtmlMapElementTarget mMap;

  #endregion

  #region Properties (protected)

  protected IHtmlMapElementTarget Map {
    get {
      if (mMap == null) {
        // The parent map is cached once found. A parent that is not a map leaves the field null,
        // so the lookup repeats on every access.
        mMap = this.Parent as IHtmlMapElementTarget;
      }

      return mMap;
    }
  }

  #endregion

  #region Target Interface

  /// <summary>
  /// VirtualHtmlAreaElementTarget does not have a point so the base Top/Left test always fails
  /// Need to override Rectangle to return the rectangle that works as a Top/Left test.
  /// </summary>
  public override Rectangle Rectangle
  {
    get {
      // The base rectangle is offset by the map's position and keeps its size: base (10,5) inside
      // a map at (100,200) gives (110,205).
      Rectangle retval = base.Rectangle;

      if (Map != null) {
        Rectangle mapRectangle = ((IHtmlElementTarget) Map).Rectangle;
        retval.X += mapRectangle.X;
        retval.Y += mapRectangle.Y;
      }

      return retval;
    }
  }

  #endregion
}
