/*
 * Wraps an mshtml.IHTMLElement3 so that every method call and property access is first offered to
 * the hooks inherited from BaseWrapper. The call reaches the wrapped element directly only when
 * the hook returns false. Methods hand over their own runtime name from
 * MethodBase.GetCurrentMethod plus an argument array, while properties hand a literal name to
 * GetProperty or SetProperty. A true result makes the hook's value or side effect final and skips
 * the element. The interface is stored once by the constructor, so every call on one wrapper
 * targets the same element.
 */
using mshtml;

namespace RaltaRix.Adapters.Web.Wrappers;

/// <summary>
/// Implements IHTMLElement3 itself, so a wrapper can be handed to any code expecting that interface
/// while each member still goes through the hook-then-fallback pattern.
/// </summary>
public class HtmlElement3Wrapper : BaseWrapper, mshtml.IHTMLElement3
{
  /// <summary>
  /// The wrapped element. It is the first argument of every hook call and the receiver of every
  /// fallback call.
  /// </summary>
  private mshtml.IHTMLElement3 mHtmlElement3; 
  
  /// <summary>
  /// Stores the element without a null check, so with a null element any fallback call throws
  /// NullReferenceException.
  /// </summary>
  public HtmlElement3Wrapper(mshtml.IHTMLElement3 element3)
  {
    mHtmlElement3 = element3; 
  }
  
  /// <summary>
  /// Both the hook and the fallback see the caller's flags value, but neither can change the
  /// caller's pvarFlags, which keeps its value after the call.
  /// </summary>
  public void mergeAttributes(mshtml.IHTMLElement mergeThis, ref object pvarFlags)
  {
    // GetCurrentMethod here yields "mergeAttributes", the interface member name, and the array
    // carries the arguments in declaration order.
    if (InvokeVoidMethod(mHtmlElement3, System.Reflection.MethodBase.GetCurrentMethod().Name, 
      new object[] {mergeThis,  pvarFlags}))
      return; 
    
    // Because of this local copy, the wrapped call's ref write-back lands in flags and is dropped
    // on return.
    object flags = pvarFlags; 
    mHtmlElement3.mergeAttributes(mergeThis,ref flags); 
  }
    
	/// <summary>
	/// Passes null instead of an empty array when there are no arguments. dragDrop follows the same
	/// convention.
	/// </summary>
	public void setActive()
	{
    if (InvokeVoidMethod(mHtmlElement3, System.Reflection.MethodBase.GetCurrentMethod().Name, 
      null))
      return; 
    
    mHtmlElement3.setActive(); 
	}
  
	/// <summary>
	/// Returns the hook's result when the hook handles the call, otherwise the element's result. As
	/// with mergeAttributes, pvarEventObject is never updated for the caller.
	/// </summary>
	public bool FireEvent(string bstrEventName, ref object pvarEventObject)
	{
    bool retVal; 
    // retVal needs no initial value because InvokeMethod must assign its out argument before
    // returning.
    if (InvokeMethod(mHtmlElement3, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
      new object[] {bstrEventName,  pvarEventObject}))
      return retVal; 
    
    object eventObject = pvarEventObject; 
		return mHtmlElement3.FireEvent(bstrEventName,ref eventObject); 
	}
    
  public bool dragDrop()
	{
    bool retVal; 
    if (InvokeMethod(mHtmlElement3, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal, 
      null))
      return retVal; 
    
		return mHtmlElement3.dragDrop(); 
	}
  
  
  /// <summary>
  /// Getter only, so this value can be read but not assigned through the wrapper. The same holds
  /// for canHaveHTML, isContentEditable, isDisabled and glyphMode.
  /// </summary>
  public bool isMultiLine
  {
    get
    {
      // This false is never returned, because GetProperty overwrites the out argument before the
      // if is tested.
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "isMultiLine",out retVal))
        return retVal; 
      
      return mHtmlElement3.isMultiLine; 
    }
  }
  public bool canHaveHTML
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "canHaveHTML",out retVal))
        return retVal; 
      
      return mHtmlElement3.canHaveHTML; 
    }
  }
  public object onlayoutcomplete
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onlayoutcomplete",out obj))
        return obj; 
      
      return mHtmlElement3.onlayoutcomplete; 
    }
    set
    {
      // When SetProperty returns true, the assignment stops here and the element's
      // onlayoutcomplete is left untouched.
      if (SetProperty(mHtmlElement3, "onlayoutcomplete", value))
        return; 
      
      mHtmlElement3.onlayoutcomplete = value; 
    }
  }
  public object onpage
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onpage",out obj))
        return obj; 
      
      return mHtmlElement3.onpage; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onpage", value))
        return; 
      
      mHtmlElement3.onpage = value; 
    }
  }
  /// <summary>
  /// The getter and setter are routed separately, so a value taken by the setter hook is read back
  /// only if the getter hook also reports true.
  /// </summary>
  public bool inflateBlock
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "inflateBlock",out retVal))
        return retVal; 
      
      return mHtmlElement3.inflateBlock; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "inflateBlock", value))
        return; 
      
      mHtmlElement3.inflateBlock = value; 
    }
  }
  public object onbeforedeactivate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onbeforedeactivate",out obj))
        return obj; 
      
      return mHtmlElement3.onbeforedeactivate; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onbeforedeactivate", value))
        return; 
      
      mHtmlElement3.onbeforedeactivate = value; 
    }
  }
  /// <summary>
  /// The hook receives the literal "contentEditable", whereas methods take their names from
  /// GetCurrentMethod. Renaming the property does not change this string.
  /// </summary>
  public string contentEditable
  {
    get
    {
      string str = null; 
      
      if (GetProperty(mHtmlElement3, "contentEditable",out str))
        return str; 
      
      return mHtmlElement3.contentEditable; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "contentEditable", value))
        return; 
      
      mHtmlElement3.contentEditable = value; 
    }
  }
  public bool isContentEditable
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "isContentEditable",out retVal))
        return retVal; 
      
      return mHtmlElement3.isContentEditable; 
    }
  }
  public bool hideFocus
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "hideFocus",out retVal))
        return retVal; 
      
      return mHtmlElement3.hideFocus; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "hideFocus", value))
        return; 
      
      mHtmlElement3.hideFocus = value; 
    }
  }
  /// <summary>
  /// disabled is writable while isDisabled below is read-only. Each is routed under its own name,
  /// so hooks see them as separate properties.
  /// </summary>
  public bool disabled
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "disabled",out retVal))
        return retVal; 
      
      return mHtmlElement3.disabled; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "disabled", value))
        return; 
      
      mHtmlElement3.disabled = value; 
    }
  }
  public bool isDisabled
  {
    get
    {
      bool retVal = false; 
      
      if (GetProperty(mHtmlElement3, "isDisabled",out retVal))
        return retVal; 
      
      return mHtmlElement3.isDisabled; 
    }
  }
  public object onmove
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onmove",out obj))
        return obj; 
      
      return mHtmlElement3.onmove; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onmove", value))
        return; 
      
      mHtmlElement3.onmove = value; 
    }
  }
  public object oncontrolselect
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "oncontrolselect",out obj))
        return obj; 
      
      return mHtmlElement3.oncontrolselect; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "oncontrolselect", value))
        return; 
      
      mHtmlElement3.oncontrolselect = value; 
    }
  }
  public object onresizestart
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onresizestart",out obj))
        return obj; 
      
      return mHtmlElement3.onresizestart; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onresizestart", value))
        return; 
      
      mHtmlElement3.onresizestart = value; 
    }
  }
  public object onresizeend
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onresizeend",out obj))
        return obj; 
      
      return mHtmlElement3.onresizeend; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onresizeend", value))
        return; 
      
      mHtmlElement3.onresizeend = value; 
    }
  }
  public object onmovestart
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onmovestart",out obj))
        return obj; 
      
      return mHtmlElement3.onmovestart; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onmovestart", value))
        return; 
      
      mHtmlElement3.onmovestart = value; 
    }
  }
  public object onmoveend
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onmoveend",out obj))
        return obj; 
      
      return mHtmlElement3.onmoveend; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onmoveend", value))
        return; 
      
      mHtmlElement3.onmoveend = value; 
    }
  }
  public object onmouseenter
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onmouseenter",out obj))
        return obj; 
      
      return mHtmlElement3.onmouseenter; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onmouseenter", value))
        return; 
      
      mHtmlElement3.onmouseenter = value; 
    }
  }
  public object onmouseleave
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onmouseleave",out obj))
        return obj; 
      
      return mHtmlElement3.onmouseleave; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onmouseleave", value))
        return; 
      
      mHtmlElement3.onmouseleave = value; 
    }
  }
  public object onactivate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "onactivate",out obj))
        return obj; 
      
      return mHtmlElement3.onactivate; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "onactivate", value))
        return; 
      
      mHtmlElement3.onactivate = value; 
    }
  }
  public object ondeactivate
  {
    get
    {
      object obj = null; 
      
      if (GetProperty(mHtmlElement3, "ondeactivate",out obj))
        return obj; 
      
      return mHtmlElement3.ondeactivate; 
    }
    set
    {
      if (SetProperty(mHtmlElement3, "ondeactivate", value))
        return; 
      
      mHtmlElement3.ondeactivate = value; 
    }
  }
  /// <summary>
  /// The -1 start value is overwritten through the out argument, so it is never the result. A false
  /// return reads glyphMode from the element instead.
  /// </summary>
  public int glyphMode
  {
    get
    {
      int retVal = -1; 
      if (GetProperty(mHtmlElement3, "glyphMode", out retVal))
        return retVal; 
      
      return mHtmlElement3.glyphMode; 
    }
  }
}
