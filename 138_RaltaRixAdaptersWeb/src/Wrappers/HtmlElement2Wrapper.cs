/*
 * Wraps an mshtml IHTMLElement2 and implements the same interface, so the wrapper can be used
 * anywhere the element itself is expected. Every method and property follows one pattern. It first
 * passes the wrapped element, the member's name as a string and its arguments to a BaseWrapper
 * helper: InvokeVoidMethod, InvokeMethod, GetProperty or SetProperty. If that helper returns true,
 * its outcome is final; only on false does the member call the same member on the wrapped
 * interface directly. The only state is the wrapped element, held from construction on.
 */
using Microsoft.Win32;
using mshtml;
namespace RaltaRix.Adapters.Web.Wrappers
{
  public class HtmlElement2Wrapper : BaseWrapper, IHTMLElement2
  {
    /// <summary>
    /// The element every member forwards to. It is assigned only in the constructor and never
    /// replaced, and it is used both as the target handed to the base helpers and for the direct
    /// fallback calls.
    /// </summary>
    private IHTMLElement2 mHtmlElement2;
    /// <summary>
    /// Stores the element as given, with no null check. A null element reaches each helper
    /// unchanged, and any member whose helper returns false would then dereference it and throw
    /// NullReferenceException.
    /// </summary>
    public HtmlElement2Wrapper(IHTMLElement2 element2)
    {
      mHtmlElement2 = element2;
    }
    /// <summary>
    /// The default of true applies only when the caller's static type is this class. Calls made
    /// through IHTMLElement2 use whatever default that interface declares, because C# takes
    /// optional values from the declared type at the call site.
    /// </summary>
    public void setCapture(bool containerCapture = true)
    {
      // The empty branch means the helper's true return already stands for the call. The else
      // branch is the direct call, so the element's own setCapture runs only when the helper
      // returns false.
      if (InvokeVoidMethod(mHtmlElement2, "setCapture", containerCapture))
      {
      }
      else
      {mHtmlElement2.setCapture(containerCapture);
      }   
      return;
    }
    public void releaseCapture()
    {
      // For parameterless members, null is passed where the argument values would go. The name
      // string is spelled exactly like the interface member in every call in this class.
      if (InvokeVoidMethod(mHtmlElement2, "releaseCapture", null))
      {
      }
      else
      {mHtmlElement2.releaseCapture();
      }   
      return;
    }
    public string componentFromPoint(int x, int y)
    {
      string res;
      // The helper writes its outcome into res. When it returns true, that value is returned as is
      // and the direct call is skipped; for example, a true return with res set to null gives the
      // caller null rather than falling through.
      if (InvokeMethod(mHtmlElement2, "componentFromPoint", out res, x, y))
        return res;
      // Reached only when the helper returned false. Whatever the helper put in res is discarded,
      // and the coordinates go straight to the wrapped element.
      return mHtmlElement2.componentFromPoint(x, y);
    }
    public void doScroll(object component)
    {
      if (InvokeVoidMethod(mHtmlElement2, "doScroll", component))
      {
      }
      else
      {mHtmlElement2.doScroll(component);
      }   
      return;
    }
    public IHTMLRectCollection getClientRects()
    {
      IHTMLRectCollection res;
      // A collection obtained from the helper is handed back unchanged. Neither path in this
      // method wraps the result in another wrapper.
      if (InvokeMethod(mHtmlElement2, "getClientRects", out res, null))
        return res;
      return mHtmlElement2.getClientRects();
    }
    public IHTMLRect getBoundingClientRect()
    {
      IHTMLRect res;
      // Same shape as getClientRects: the helper's IHTMLRect wins on true, and otherwise the
      // element supplies it.
      if (InvokeMethod(mHtmlElement2, "getBoundingClientRect", out res, null))
        return res;
      return mHtmlElement2.getBoundingClientRect();
    }
    /// <summary>
    /// The empty-string default for language is forwarded unchanged to both the helper and the
    /// direct call. As with setCapture, that default applies only to calls made through this
    /// class's type.
    /// </summary>
    public void setExpression(string propname, string expression, string language = "")
    {
      if (InvokeVoidMethod(mHtmlElement2, "setExpression", propname, expression, language))
      {
      }
      else
      {mHtmlElement2.setExpression(propname, expression, language);
      }   
      return;
    }
    public object getExpression(string propname)
    {
      object res;
      // The value is typed object, and it is passed back without conversion on either path.
      if (InvokeMethod(mHtmlElement2, "getExpression", out res, propname))
        return res;
      return mHtmlElement2.getExpression(propname);
    }
    public bool removeExpression(string propname)
    {
      bool res;
      // The bool result comes either from the helper's out value or from the element, never from
      // both.
      if (InvokeMethod(mHtmlElement2, "removeExpression", out res, propname))
        return res;
      return mHtmlElement2.removeExpression(propname);
    }
    public void focus()
    {
      // A true helper return means the element's own focus is not called here; blur below follows
      // the identical shape.
      if (InvokeVoidMethod(mHtmlElement2, "focus", null))
      {
      }
      else
      {mHtmlElement2.focus();
      }   
      return;
    }
    public void blur()
    {
      if (InvokeVoidMethod(mHtmlElement2, "blur", null))
      {
      }
      else
      {mHtmlElement2.blur();
      }   
      return;
    }
    public void addFilter(object pUnk)
    {
      // The filter object is forwarded unchanged to whichever path handles the call, and
      // removeFilter mirrors this with the same argument.
      if (InvokeVoidMethod(mHtmlElement2, "addFilter", pUnk))
      {
      }
      else
      {mHtmlElement2.addFilter(pUnk);
      }   
      return;
    }
    public void removeFilter(object pUnk)
    {
      if (InvokeVoidMethod(mHtmlElement2, "removeFilter", pUnk))
      {
      }
      else
      {mHtmlElement2.removeFilter(pUnk);
      }   
      return;
    }
    public bool attachEvent(string @event, object pdisp)
    {
      bool res;
      // The @ prefix lets the C# keyword event serve as a parameter name. The name string handed
      // to the helper is the member name, and the event name and handler pdisp follow as
      // arguments.
      if (InvokeMethod(mHtmlElement2, "attachEvent", out res, @event, pdisp))
        return res;
      return mHtmlElement2.attachEvent(@event, pdisp);
    }
    public void detachEvent(string @event, object pdisp)
    {
      // Takes the same pair as attachEvent but, being void, gives the caller no sign of which path
      // handled it.
      if (InvokeVoidMethod(mHtmlElement2, "detachEvent", @event, pdisp))
      {
      }
      else
      {mHtmlElement2.detachEvent(@event, pdisp);
      }   
      return;
    }
    public object createControlRange()
    {
      object res;
      // The return type is object, so the helper's result is passed back without any cast.
      if (InvokeMethod(mHtmlElement2, "createControlRange", out res, null))
        return res;
      return mHtmlElement2.createControlRange();
    }
    public void clearAttributes()
    {
      if (InvokeVoidMethod(mHtmlElement2, "clearAttributes", null))
      {
      }
      else
      {mHtmlElement2.clearAttributes();
      }   
      return;
    }
    public void mergeAttributes(IHTMLElement mergeThis)
    {
      // The element to merge is passed as is, so either path sees the same value.
      if (InvokeVoidMethod(mHtmlElement2, "mergeAttributes", mergeThis))
      {
      }
      else
      {mHtmlElement2.mergeAttributes(mergeThis);
      }   
      return;
    }
    public IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement)
    {
      IHTMLElement res;
      // The where string is forwarded without validation. Any rejection of an unknown position
      // comes from whichever path handles the call.
      if (InvokeMethod(mHtmlElement2, "insertAdjacentElement", out res, where, insertedElement))
        return res;
      return mHtmlElement2.insertAdjacentElement(where, insertedElement);
    }
    public IHTMLElement applyElement(IHTMLElement apply, string where)
    {
      IHTMLElement res;
      // The argument order here is apply before where, the reverse of insertAdjacentElement, and
      // both the helper call and the direct call keep that order.
      if (InvokeMethod(mHtmlElement2, "applyElement", out res, apply, where))
        return res;
      return mHtmlElement2.applyElement(apply, where);
    }
    public string getAdjacentText(string where)
    {
      string res;
      if (InvokeMethod(mHtmlElement2, "getAdjacentText", out res, where))
        return res;
      return mHtmlElement2.getAdjacentText(where);
    }
    public string replaceAdjacentText(string where, string newText)
    {
      string res;
      // Returns a string from whichever path ran. Neither text argument is checked here.
      if (InvokeMethod(mHtmlElement2, "replaceAdjacentText", out res, where, newText))
        return res;
      return mHtmlElement2.replaceAdjacentText(where, newText);
    }
    public int addBehavior(string bstrUrl, ref object pvarFactory)
    {
      int res;
      // Only the current value of pvarFactory is passed to the helper, not a reference to the
      // caller's variable, so the helper cannot reassign it.
      if (InvokeMethod(mHtmlElement2, "addBehavior", out res, bstrUrl, pvarFactory))
        return res;
      // The direct call needs a ref argument, so the value is copied into a local and that local
      // is passed by reference. On both paths, the caller's pvarFactory keeps the value it had on
      // entry.
      object factory = pvarFactory;
      return mHtmlElement2.addBehavior(bstrUrl, ref factory);
    }
    public bool removeBehavior(int cookie)
    {
      bool res;
      // The cookie is forwarded as an int, unchanged, to both paths.
      if (InvokeMethod(mHtmlElement2, "removeBehavior", out res, cookie))
        return res;
      return mHtmlElement2.removeBehavior(cookie);
    }
    public IHTMLElementCollection getElementsByTagName(string v)
    {
      IHTMLElementCollection res;
      // The tag name v is forwarded as given to both paths.
      if (InvokeMethod(mHtmlElement2, "getElementsByTagName", out res, v))
        return res;
      return mHtmlElement2.getElementsByTagName(v);
    }
    public string scopeName
    {
      get
      {
        string res;
        // Read-only members like this one implement only get. The bool from GetProperty decides
        // whether res is returned or the element is read instead.
        if (GetProperty<string>(mHtmlElement2, "scopeName", out res))
          return res;
        return mHtmlElement2.scopeName;
      }
    }
    /// <summary>
    /// Handler properties are typed object and take whatever value the caller assigns. Both
    /// accessors follow the get and set pattern used throughout the class.
    /// </summary>
    public object onlosecapture
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onlosecapture", out res))
          return res;
        return mHtmlElement2.onlosecapture;
      }
      set
      {
        // Returning on a true result keeps the direct assignment below from running, so the
        // element's setter is used only when the helper returns false.
        if (SetProperty<object>(mHtmlElement2, "onlosecapture", value))
          return;
        mHtmlElement2.onlosecapture = value;
      }
    }
    public object onscroll
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onscroll", out res))
          return res;
        return mHtmlElement2.onscroll;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onscroll", value))
          return;
        mHtmlElement2.onscroll = value;
      }
    }
    public object ondrag
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondrag", out res))
          return res;
        return mHtmlElement2.ondrag;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondrag", value))
          return;
        mHtmlElement2.ondrag = value;
      }
    }
    public object ondragend
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondragend", out res))
          return res;
        return mHtmlElement2.ondragend;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondragend", value))
          return;
        mHtmlElement2.ondragend = value;
      }
    }
    public object ondragenter
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondragenter", out res))
          return res;
        return mHtmlElement2.ondragenter;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondragenter", value))
          return;
        mHtmlElement2.ondragenter = value;
      }
    }
    public object ondragover
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondragover", out res))
          return res;
        return mHtmlElement2.ondragover;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondragover", value))
          return;
        mHtmlElement2.ondragover = value;
      }
    }
    public object ondragleave
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondragleave", out res))
          return res;
        return mHtmlElement2.ondragleave;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondragleave", value))
          return;
        mHtmlElement2.ondragleave = value;
      }
    }
    public object ondrop
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "ondrop", out res))
          return res;
        return mHtmlElement2.ondrop;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "ondrop", value))
          return;
        mHtmlElement2.ondrop = value;
      }
    }
    public object onbeforecut
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onbeforecut", out res))
          return res;
        return mHtmlElement2.onbeforecut;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onbeforecut", value))
          return;
        mHtmlElement2.onbeforecut = value;
      }
    }
    public object oncut
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "oncut", out res))
          return res;
        return mHtmlElement2.oncut;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "oncut", value))
          return;
        mHtmlElement2.oncut = value;
      }
    }
    public object onbeforecopy
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onbeforecopy", out res))
          return res;
        return mHtmlElement2.onbeforecopy;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onbeforecopy", value))
          return;
        mHtmlElement2.onbeforecopy = value;
      }
    }
    public object oncopy
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "oncopy", out res))
          return res;
        return mHtmlElement2.oncopy;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "oncopy", value))
          return;
        mHtmlElement2.oncopy = value;
      }
    }
    public object onbeforepaste
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onbeforepaste", out res))
          return res;
        return mHtmlElement2.onbeforepaste;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onbeforepaste", value))
          return;
        mHtmlElement2.onbeforepaste = value;
      }
    }
    public object onpaste
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onpaste", out res))
          return res;
        return mHtmlElement2.onpaste;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onpaste", value))
          return;
        mHtmlElement2.onpaste = value;
      }
    }
    public IHTMLCurrentStyle currentStyle
    {
      get
      {
        IHTMLCurrentStyle res;
        // The style object is returned as received, and this class applies no wrapper to it.
        if (GetProperty<IHTMLCurrentStyle>(mHtmlElement2, "currentStyle", out res))
          return res;
        return mHtmlElement2.currentStyle;
      }
    }
    public object onpropertychange
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onpropertychange", out res))
          return res;
        return mHtmlElement2.onpropertychange;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onpropertychange", value))
          return;
        mHtmlElement2.onpropertychange = value;
      }
    }
    public short tabIndex
    {
      get
      {
        short res;
        // The type argument short matches the interface's property type, so the helper's out value
        // is returned without conversion.
        if (GetProperty<short>(mHtmlElement2, "tabIndex", out res))
          return res;
        return mHtmlElement2.tabIndex;
      }
      set
      {
        if (SetProperty<short>(mHtmlElement2, "tabIndex", value))
          return;
        mHtmlElement2.tabIndex = value;
      }
    }
    public string accessKey
    {
      get
      {
        string res;
        if (GetProperty<string>(mHtmlElement2, "accessKey", out res))
          return res;
        return mHtmlElement2.accessKey;
      }
      set
      {
        if (SetProperty<string>(mHtmlElement2, "accessKey", value))
          return;
        mHtmlElement2.accessKey = value;
      }
    }
    public object onblur
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onblur", out res))
          return res;
        return mHtmlElement2.onblur;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onblur", value))
          return;
        mHtmlElement2.onblur = value;
      }
    }
    public object onfocus
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onfocus", out res))
          return res;
        return mHtmlElement2.onfocus;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onfocus", value))
          return;
        mHtmlElement2.onfocus = value;
      }
    }
    public object onresize
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onresize", out res))
          return res;
        return mHtmlElement2.onresize;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onresize", value))
          return;
        mHtmlElement2.onresize = value;
      }
    }
    public int clientHeight
    {
      get
      {
        int res;
        // For value types such as int, res always holds some value after the out call. That value
        // is used only when the helper returns true; on false it is dropped and the element is
        // read.
        if (GetProperty<int>(mHtmlElement2, "clientHeight", out res))
          return res;
        return mHtmlElement2.clientHeight;
      }
    }
    public int clientWidth
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "clientWidth", out res))
          return res;
        return mHtmlElement2.clientWidth;
      }
    }
    public int clientTop
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "clientTop", out res))
          return res;
        return mHtmlElement2.clientTop;
      }
    }
    public int clientLeft
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "clientLeft", out res))
          return res;
        return mHtmlElement2.clientLeft;
      }
    }
    public object readyState
    {
      get
      {
        object res;
        // Read as object here, while readyStateValue further down reads an int through
        // GetProperty<int>. The two are separate members of the interface.
        if (GetProperty<object>(mHtmlElement2, "readyState", out res))
          return res;
        return mHtmlElement2.readyState;
      }
    }
    public object onreadystatechange
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onreadystatechange", out res))
          return res;
        return mHtmlElement2.onreadystatechange;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onreadystatechange", value))
          return;
        mHtmlElement2.onreadystatechange = value;
      }
    }
    public object onrowsdelete
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onrowsdelete", out res))
          return res;
        return mHtmlElement2.onrowsdelete;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onrowsdelete", value))
          return;
        mHtmlElement2.onrowsdelete = value;
      }
    }
    public object onrowsinserted
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onrowsinserted", out res))
          return res;
        return mHtmlElement2.onrowsinserted;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onrowsinserted", value))
          return;
        mHtmlElement2.onrowsinserted = value;
      }
    }
    public object oncellchange
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "oncellchange", out res))
          return res;
        return mHtmlElement2.oncellchange;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "oncellchange", value))
          return;
        mHtmlElement2.oncellchange = value;
      }
    }
    public string dir
    {
      get
      {
        string res;
        if (GetProperty<string>(mHtmlElement2, "dir", out res))
          return res;
        return mHtmlElement2.dir;
      }
      set
      {
        // The direction string is set without checking its content, and either path receives the
        // caller's value unchanged.
        if (SetProperty<string>(mHtmlElement2, "dir", value))
          return;
        mHtmlElement2.dir = value;
      }
    }
    public int scrollHeight
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "scrollHeight", out res))
          return res;
        return mHtmlElement2.scrollHeight;
      }
    }
    public int scrollWidth
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "scrollWidth", out res))
          return res;
        return mHtmlElement2.scrollWidth;
      }
    }
    public int scrollTop
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "scrollTop", out res))
          return res;
        return mHtmlElement2.scrollTop;
      }
      set
      {
        // A new scroll position goes to the helper first. The direct assignment to the element
        // runs only when the helper returns false; scrollLeft below behaves the same way.
        if (SetProperty<int>(mHtmlElement2, "scrollTop", value))
          return;
        mHtmlElement2.scrollTop = value;
      }
    }
    public int scrollLeft
    {
      get
      {
        int res;
        if (GetProperty<int>(mHtmlElement2, "scrollLeft", out res))
          return res;
        return mHtmlElement2.scrollLeft;
      }
      set
      {
        if (SetProperty<int>(mHtmlElement2, "scrollLeft", value))
          return;
        mHtmlElement2.scrollLeft = value;
      }
    }
    public object oncontextmenu
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "oncontextmenu", out res))
          return res;
        return mHtmlElement2.oncontextmenu;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "oncontextmenu", value))
          return;
        mHtmlElement2.oncontextmenu = value;
      }
    }
    public bool canHaveChildren
    {
      get
      {
        bool res;
        // Get-only, with no setter in the wrapper, so the flag is never written through this
        // class.
        if (GetProperty<bool>(mHtmlElement2, "canHaveChildren", out res))
          return res;
        return mHtmlElement2.canHaveChildren;
      }
    }
    public IHTMLStyle runtimeStyle
    {
      get
      {
        IHTMLStyle res;
        // Returns IHTMLStyle, not the IHTMLCurrentStyle that currentStyle returns, and each
        // property uses its own type argument with GetProperty.
        if (GetProperty<IHTMLStyle>(mHtmlElement2, "runtimeStyle", out res))
          return res;
        return mHtmlElement2.runtimeStyle;
      }
    }
    public object behaviorUrns
    {
      get
      {
        object res;
        // Get-only object, passed back as received from whichever path answered.
        if (GetProperty<object>(mHtmlElement2, "behaviorUrns", out res))
          return res;
        return mHtmlElement2.behaviorUrns;
      }
    }
    public string tagUrn
    {
      get
      {
        string res;
        if (GetProperty<string>(mHtmlElement2, "tagUrn", out res))
          return res;
        return mHtmlElement2.tagUrn;
      }
      set
      {
        // One of the string properties with a setter. It uses the same return-on-true rule as the
        // handler properties.
        if (SetProperty<string>(mHtmlElement2, "tagUrn", value))
          return;
        mHtmlElement2.tagUrn = value;
      }
    }
    public object onbeforeeditfocus
    {
      get
      {
        object res;
        if (GetProperty<object>(mHtmlElement2, "onbeforeeditfocus", out res))
          return res;
        return mHtmlElement2.onbeforeeditfocus;
      }
      set
      {
        if (SetProperty<object>(mHtmlElement2, "onbeforeeditfocus", value))
          return;
        mHtmlElement2.onbeforeeditfocus = value;
      }
    }
    public int readyStateValue
    {
      get
      {
        int res;
        // Follows the same read-only int pattern as clientHeight: the helper's value is used on
        // true, and otherwise the element is read.
        if (GetProperty<int>(mHtmlElement2, "readyStateValue", out res))
          return res;
        return mHtmlElement2.readyStateValue;
      }
    }
  }
}
