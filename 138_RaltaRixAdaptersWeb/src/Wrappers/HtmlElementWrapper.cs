/*
 * Wraps an mshtml.IHTMLElement with the same hook-then-fallback routing as the IHTMLElement3
 * wrapper. Each method offers its runtime name and arguments to InvokeVoidMethod or InvokeMethod,
 * and each property offers a literal name to GetProperty or SetProperty. Only a false result sends
 * the call on to the stored element. Unlike the IHTMLElement3 wrapper, this one also exposes the
 * raw element through Element. Values that are themselves elements, styles or collections are
 * handed back exactly as the hook or element gives them.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers;

/// <summary>
/// The class both wraps and implements IHTMLElement, so a wrapper can stand in wherever the plain
/// interface is accepted.
/// </summary>
public class HtmlElementWrapper : BaseWrapper, mshtml.IHTMLElement
{
  /// <summary>
  /// Set only by the constructor. The fallback calls and the Element property both read it.
  /// </summary>
  private mshtml.IHTMLElement mHtmlElement; 
  
  /// <summary>
  /// No null check is made, so a null element makes every fallback call throw
  /// NullReferenceException.
  /// </summary>
  public HtmlElementWrapper(mshtml.IHTMLElement element)
  {
    mHtmlElement = element; 
  }
  
  /// <summary>
  /// Returns the wrapped interface itself, so calls made on it go straight to the element and skip
  /// the hooks.
  /// </summary>
  public mshtml.IHTMLElement Element
  {
    get
    {
      return mHtmlElement; 
    }
  }
  
  /// <summary>
  /// The default of 1 for lFlags applies only to callers holding a HtmlElementWrapper. A call
  /// through an IHTMLElement reference takes its default, if any, from the interface declaration.
  /// </summary>
  public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1)
  {
    // All three arguments, including a defaulted lFlags, go into the array in declaration order,
    // so the hook always receives three elements.
    if (InvokeVoidMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, 
        new object[] {strAttributeName,  AttributeValue, lFlags}))
      return; 
    
    mHtmlElement.setAttribute(strAttributeName,AttributeValue, lFlags);
  }
  
  /// <summary>
  /// Defaults lFlags to 0, unlike setAttribute and removeAttribute, which default to 1. A handling
  /// hook supplies the returned object; otherwise the element's getAttribute does.
  /// </summary>
  public object getAttribute(string strAttributeName, int lFlags = 0)
  {
    object retVal; 
    // Whatever object a handling hook supplies, null included, is passed back unchanged.
    if (InvokeMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
       new object[] {strAttributeName,  lFlags}))
      return retVal; 
    
		return mHtmlElement.getAttribute(strAttributeName,lFlags); 
  }
  
  /// <summary>
  /// For example, removeAttribute("title") forwards {"title", 1} to the hook and returns its bool
  /// if it handles the call, otherwise the element's bool.
  /// </summary>
  public bool removeAttribute(string strAttributeName, int lFlags = 1)
  {
    bool retVal; 
    if (InvokeMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
       new object[] {strAttributeName,  lFlags}))
      return retVal; 
    
		return mHtmlElement.removeAttribute(strAttributeName,lFlags); 
  }
  
  public void scrollIntoView(object varargStart)
	{
    // Comparing with true is the same test as the bare bool checks elsewhere. varargStart is
    // forwarded unchanged, null included.
    if (InvokeVoidMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, 
        new object []{varargStart}) == true)
      return; 
    
		mHtmlElement.scrollIntoView(varargStart); 
	}
  
	/// <summary>
	/// pChild is forwarded as given, so if it is itself a wrapper, the element's contains receives
	/// the wrapper object.
	/// </summary>
	public bool contains(mshtml.IHTMLElement pChild)
	{
    bool retVal; 
    if (InvokeMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
        new object []{pChild}))
      return retVal; 
    
		return mHtmlElement.contains(pChild); 
	}
  
	/// <summary>
	/// where and html are passed through without any checks of their own.
	/// </summary>
	public void insertAdjacentHTML(string where, string html)
	{
    if (InvokeVoidMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, 
        new object []{where, html}))
      return; 
    
		mHtmlElement.insertAdjacentHTML(where,html); 
	}
  
	public void insertAdjacentText(string where, string text)
	{
    if (InvokeVoidMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, 
        new object []{where, text}))
      return; 
    
		mHtmlElement.insertAdjacentText(where,text); 
	}
  
	/// <summary>
	/// click has no arguments, so null is passed instead of an argument array.
	/// </summary>
	public void click()
	{
    if (InvokeVoidMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, 
         null))
      return; 
    
		mHtmlElement.click(); 
	}
  
  /// <summary>
  /// Lower-case toString is the interface member and is distinct from Object.ToString, which this
  /// class does not override.
  /// </summary>
  public string toString()
	{
    string retVal; 
    // GetCurrentMethod yields "toString" here, so the hook sees the lower-case interface name.
    if (InvokeMethod(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
         null))
      return retVal; 
    
		return mHtmlElement.toString(); 
	}
  
  
  /// <summary>
  /// className, id, title, language, lang and the inner and outer HTML and text properties all
  /// follow this shape, with getter and setter routed independently under one literal name.
  /// </summary>
  public string className
  {
    get
    {
      // If GetProperty reports true, even a null string it supplies is returned instead of the
      // element's className.
      string str = null; 
      
      if (GetProperty(mHtmlElement, "className",out str))
        return str; 
      
      return mHtmlElement.className; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "className", value))
        return; 
      
      mHtmlElement.className = value; 
    }
  }
  public string id
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "id",out str))
        return str; 
      
      return mHtmlElement.id; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "id", value))
        return; 
      
      mHtmlElement.id = value; 
    }
  }
  /// <summary>
  /// tagName has only a getter, so it cannot be assigned through the wrapper.
  /// </summary>
  public string tagName
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "tagName",out str))
        return str; 
      
      return mHtmlElement.tagName; 
    }
  }
  /// <summary>
  /// The parent comes back as a plain IHTMLElement, not a new HtmlElementWrapper, so member calls
  /// on it pass through no hook.
  /// </summary>
  public mshtml.IHTMLElement parentElement
  {
    get
    {
      mshtml.IHTMLElement obj = null; 
      
      if (GetProperty(mHtmlElement, "parentElement",out obj))
        return obj; 
      
      return mHtmlElement.parentElement; 
    }
  }
  /// <summary>
  /// The style object is returned unwrapped, so changes made on it go straight to that object
  /// without passing SetProperty.
  /// </summary>
  public mshtml.IHTMLStyle style
  {
    get
    {
      mshtml.IHTMLStyle obj = null; 
      
      if (GetProperty(mHtmlElement, "style",out obj))
        return obj; 
      
      return mHtmlElement.style; 
    }
  }
  public object onhelp
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onhelp",out obj))
        return obj; 
      
      return mHtmlElement.onhelp; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onhelp", value))
        return; 
      
      mHtmlElement.onhelp = value; 
    }
  }
  /// <summary>
  /// Event handler slots are typed object and accept any value. The setter hands the value to
  /// SetProperty first and assigns onclick on the element only when the hook declines.
  /// </summary>
  public object onclick
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onclick",out obj))
        return obj; 
      
      return mHtmlElement.onclick; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onclick", value))
        return; 
      
      mHtmlElement.onclick = value; 
    }
  }
  public object ondblclick
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "ondblclick",out obj))
        return obj; 
      
      return mHtmlElement.ondblclick; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "ondblclick", value))
        return; 
      
      mHtmlElement.ondblclick = value; 
    }
  }
  public object onkeydown
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onkeydown",out obj))
        return obj; 
      
      return mHtmlElement.onkeydown; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onkeydown", value))
        return; 
      
      mHtmlElement.onkeydown = value; 
    }
  }
  public object onkeyup
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onkeyup",out obj))
        return obj; 
      
      return mHtmlElement.onkeyup; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onkeyup", value))
        return; 
      
      mHtmlElement.onkeyup = value; 
    }
  }
  public object onkeypress
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onkeypress",out obj))
        return obj; 
      
      return mHtmlElement.onkeypress; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onkeypress", value))
        return; 
      
      mHtmlElement.onkeypress = value; 
    }
  }
  public object onmouseout
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onmouseout",out obj))
        return obj; 
      
      return mHtmlElement.onmouseout; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onmouseout", value))
        return; 
      
      mHtmlElement.onmouseout = value; 
    }
  }
  public object onmouseover
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onmouseover",out obj))
        return obj; 
      
      return mHtmlElement.onmouseover; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onmouseover", value))
        return; 
      
      mHtmlElement.onmouseover = value; 
    }
  }
  public object onmousemove
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onmousemove",out obj))
        return obj; 
      
      return mHtmlElement.onmousemove; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onmousemove", value))
        return; 
      
      mHtmlElement.onmousemove = value; 
    }
  }
  public object onmousedown
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onmousedown",out obj))
        return obj; 
      
      return mHtmlElement.onmousedown; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onmousedown", value))
        return; 
      
      mHtmlElement.onmousedown = value; 
    }
  }
  public object onmouseup
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onmouseup",out obj))
        return obj; 
      
      return mHtmlElement.onmouseup; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onmouseup", value))
        return; 
      
      mHtmlElement.onmouseup = value; 
    }
  }
  /// <summary>
  /// document is typed object and read-only here, and it is returned without any cast or wrapping.
  /// </summary>
  public object document
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "document",out obj))
        return obj; 
      
      return mHtmlElement.document; 
    }
  }
  public string title
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "title",out str))
        return str; 
      
      return mHtmlElement.title; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "title", value))
        return; 
      
      mHtmlElement.title = value; 
    }
  }
  public string language
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "language",out str))
        return str; 
      
      return mHtmlElement.language; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "language", value))
        return; 
      
      mHtmlElement.language = value; 
    }
  }
  public object onselectstart
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onselectstart",out obj))
        return obj; 
      
      return mHtmlElement.onselectstart; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onselectstart", value))
        return; 
      
      mHtmlElement.onselectstart = value; 
    }
  }
  public int sourceIndex
  {
    get
    {
      // GetProperty must assign the out argument, so -1 is always overwritten. A false result
      // reads sourceIndex from the element instead.
      int retVal = -1; 
      if (GetProperty(mHtmlElement, "sourceIndex", out retVal))
        return retVal; 
      
      return mHtmlElement.sourceIndex; 
    }
  }
  public object recordNumber
  {
    get
    {
      // Here -1 is boxed into an object, but it is likewise overwritten through the out argument
      // before it could be returned.
      object retVal = -1; 
      if (GetProperty(mHtmlElement, "recordNumber", out retVal))
        return retVal; 
      
      return mHtmlElement.recordNumber; 
    }
  }
  public string lang
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "lang",out str))
        return str; 
      
      return mHtmlElement.lang; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "lang", value))
        return; 
      
      mHtmlElement.lang = value; 
    }
  }
  /// <summary>
  /// offsetLeft, offsetTop, offsetWidth and offsetHeight are read-only ints that repeat the
  /// sourceIndex pattern, each under its own literal name.
  /// </summary>
  public int offsetLeft
  {
    get
    {
      int retVal = -1; 
      if (GetProperty(mHtmlElement, "offsetLeft", out retVal))
        return retVal; 
      
      return mHtmlElement.offsetLeft; 
    }
  }
  public int offsetTop
  {
    get
    {
      int retVal = -1; 
      if (GetProperty(mHtmlElement, "offsetTop", out retVal))
        return retVal; 
      
      return mHtmlElement.offsetTop; 
    }
  }
  public int offsetWidth
  {
    get
    {
      int retVal = -1; 
      if (GetProperty(mHtmlElement, "offsetWidth", out retVal))
        return retVal; 
      
      return mHtmlElement.offsetWidth; 
    }
  }
  public int offsetHeight
  {
    get
    {
      int retVal = -1; 
      if (GetProperty(mHtmlElement, "offsetHeight", out retVal))
        return retVal; 
      
      return mHtmlElement.offsetHeight; 
    }
  }
  /// <summary>
  /// Returned unwrapped, like parentElement and parentTextEdit.
  /// </summary>
  public mshtml.IHTMLElement offsetParent
  {
    get
    {
      mshtml.IHTMLElement obj = null; 
      
      if (GetProperty(mHtmlElement, "offsetParent",out obj))
        return obj; 
      
      return mHtmlElement.offsetParent; 
    }
  }
  public string innerHTML
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "innerHTML",out str))
        return str; 
      
      return mHtmlElement.innerHTML; 
    }
    // A hook that returns true takes over the write entirely and the element's markup is not
    // replaced. With false, the whole string goes to the element's innerHTML.
    set
    {
      if (SetProperty(mHtmlElement, "innerHTML", value))
        return; 
      
      mHtmlElement.innerHTML = value; 
    }
  }
  public string innerText
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "innerText",out str))
        return str; 
      
      return mHtmlElement.innerText; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "innerText", value))
        return; 
      
      mHtmlElement.innerText = value; 
    }
  }
  public string outerHTML
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "outerHTML",out str))
        return str; 
      
      return mHtmlElement.outerHTML; 
    }
    set
    {
      // Assigning outerHTML on the element replaces that element in the document, while
      // mHtmlElement keeps referring to the old one.
      if (SetProperty(mHtmlElement, "outerHTML", value))
        return; 
      
      mHtmlElement.outerHTML = value; 
    }
  }
  public string outerText
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement, "outerText",out str))
        return str; 
      
      return mHtmlElement.outerText; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "outerText", value))
        return; 
      
      mHtmlElement.outerText = value; 
    }
  }
  public mshtml.IHTMLElement parentTextEdit
  {
    get
    {
      mshtml.IHTMLElement obj = null; 
      
      if (GetProperty(mHtmlElement, "parentTextEdit",out obj))
        return obj; 
      
      return mHtmlElement.parentTextEdit; 
    }
  }
  /// <summary>
  /// Read-only bool whose false start value is overwritten by GetProperty through the out argument.
  /// </summary>
  public bool isTextEdit
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement, "isTextEdit",out retVal))
        return retVal; 
      
      return mHtmlElement.isTextEdit; 
    }
  }
  /// <summary>
  /// The filters collection is typed as IHTMLFiltersCollection and is handed back as supplied, with
  /// no wrapping.
  /// </summary>
  public mshtml.IHTMLFiltersCollection filters
  {
    get
    {
      mshtml.IHTMLFiltersCollection obj = null; 
      
      if (GetProperty(mHtmlElement, "filters",out obj))
        return obj; 
      
      return mHtmlElement.filters; 
    }
  }
  /// <summary>
  /// ondragstart and the data handlers that follow repeat the onclick pattern under their own
  /// literal names.
  /// </summary>
  public object ondragstart
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "ondragstart",out obj))
        return obj; 
      
      return mHtmlElement.ondragstart; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "ondragstart", value))
        return; 
      
      mHtmlElement.ondragstart = value; 
    }
  }
  public object onbeforeupdate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onbeforeupdate",out obj))
        return obj; 
      
      return mHtmlElement.onbeforeupdate; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onbeforeupdate", value))
        return; 
      
      mHtmlElement.onbeforeupdate = value; 
    }
  }
  public object onafterupdate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onafterupdate",out obj))
        return obj; 
      
      return mHtmlElement.onafterupdate; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onafterupdate", value))
        return; 
      
      mHtmlElement.onafterupdate = value; 
    }
  }
  public object onerrorupdate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onerrorupdate",out obj))
        return obj; 
      
      return mHtmlElement.onerrorupdate; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onerrorupdate", value))
        return; 
      
      mHtmlElement.onerrorupdate = value; 
    }
  }
  public object onrowexit
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onrowexit",out obj))
        return obj; 
      
      return mHtmlElement.onrowexit; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onrowexit", value))
        return; 
      
      mHtmlElement.onrowexit = value; 
    }
  }
  public object onrowenter
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onrowenter",out obj))
        return obj; 
      
      return mHtmlElement.onrowenter; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onrowenter", value))
        return; 
      
      mHtmlElement.onrowenter = value; 
    }
  }
  public object ondatasetchanged
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "ondatasetchanged",out obj))
        return obj; 
      
      return mHtmlElement.ondatasetchanged; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "ondatasetchanged", value))
        return; 
      
      mHtmlElement.ondatasetchanged = value; 
    }
  }
  public object ondataavailable
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "ondataavailable",out obj))
        return obj; 
      
      return mHtmlElement.ondataavailable; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "ondataavailable", value))
        return; 
      
      mHtmlElement.ondataavailable = value; 
    }
  }
  public object ondatasetcomplete
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "ondatasetcomplete",out obj))
        return obj; 
      
      return mHtmlElement.ondatasetcomplete; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "ondatasetcomplete", value))
        return; 
      
      mHtmlElement.ondatasetcomplete = value; 
    }
  }
  public object onfilterchange
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "onfilterchange",out obj))
        return obj; 
      
      return mHtmlElement.onfilterchange; 
    }
    set
    {
      if (SetProperty(mHtmlElement, "onfilterchange", value))
        return; 
      
      mHtmlElement.onfilterchange = value; 
    }
  }
  /// <summary>
  /// children and all are typed object and read-only. Whatever collection the hook or element
  /// returns is handed back without a cast.
  /// </summary>
  public object children
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "children",out obj))
        return obj; 
      
      return mHtmlElement.children; 
    }
  }
  public object all
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement, "all",out obj))
        return obj; 
      
      return mHtmlElement.all; 
    }
  }
}
