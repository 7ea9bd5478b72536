/*
 * Exposes an mshtml.IHTMLEmbedElement whose members go only through BaseWrapper's GetProperty and
 * SetProperty, with no fallback to the stored element, and each setter ignores SetProperty's
 * result. Inside an accessor, GetCurrentMethod yields the accessor name, such as "get_src" or
 * "set_src", and that is the name the hooks receive.
 */
using mshtml;
namespace RaltaRix.Adapters.Web.Wrappers;

public class HtmlEmbedElementWrapper : BaseWrapper, mshtml.IHTMLEmbedElement
{
  /// <summary>
  /// Used only as the target argument of the hooks; no member reads it directly.
  /// </summary>
  private mshtml.IHTMLEmbedElement mHtmlElement; 
  
  public HtmlEmbedElementWrapper(mshtml.IHTMLEmbedElement element)
  {
    mHtmlElement = element; 
  }
  
  public string hidden
  {
    get
    {
      string retVal; 
      // The bool from GetProperty is discarded, so retVal is returned whether or not the hook
      // handled the call.
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
  
  /// <summary>
  /// palette and pluginspage have only getters, so they are read-only through this wrapper.
  /// </summary>
  public string palette
  {
    get
    {
      string retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
  }
  
  public string pluginspage
  {
    get
    {
      string retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
  }
  
  public string src
  {
    get
    {
      string retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
  
  public string units
  {
    get
    {
      string retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
  
  public string name
  {
    get
    {
      string retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
  
  /// <summary>
  /// width and height are typed object, so any value is passed to SetProperty unchanged.
  /// </summary>
  public object width
  {
    get
    {
      object retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
  
  public object height
  {
    get
    {
      object retVal; 
      GetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, out retVal); 
      
      return retVal; 
    }
    set
    {
      SetProperty(mHtmlElement, System.Reflection.MethodBase.GetCurrentMethod().Name, value); 
    }
  }
}
