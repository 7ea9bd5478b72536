/*
 * Event data holding a fixed HtmlElement; a handler may assign ParentTarget, otherwise null.
 */
using System;

namespace RaltaRix.Adapters.Web;

public class ResolveParentEventArgs : EventArgs {
  public HtmlElement Target { get; private set; }

  public ITarget ParentTarget { get; set; }

  public ResolveParentEventArgs(HtmlElement target) => Target = target;
}
