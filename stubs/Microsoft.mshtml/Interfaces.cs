// Stands in for Microsoft.mshtml.dll: the interop interfaces of Internet Explorer's HTML document object model.
// The browser implements them through COM, which this machine does not have; here they are plain interfaces
// with the members the product calls, so that code written against them builds.
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace mshtml
{
    public interface IHTMLAnchorElement
    {
        void focus();
        void blur();
        string href { get; set; }
        string target { get; set; }
        string rel { get; set; }
        string rev { get; set; }
        string urn { get; set; }
        string Methods { get; set; }
        string name { get; set; }
        string host { get; set; }
        string hostname { get; set; }
        string pathname { get; set; }
        string port { get; set; }
        string protocol { get; set; }
        string search { get; set; }
        string hash { get; set; }
        object onblur { get; set; }
        object onfocus { get; set; }
        string accessKey { get; set; }
        string protocolLong { get; }
        string mimeType { get; }
        string nameProp { get; }
        short tabIndex { get; set; }
    }

    public interface IHTMLAreaElement
    {
    }

    public interface IHTMLAreasCollection
    {
    }

    public interface IHTMLButtonElement
    {
        IHTMLTxtRange createTextRange();
        string type { get; }
        string value { get; set; }
        string name { get; set; }
        object status { get; set; }
        bool disabled { get; set; }
        IHTMLFormElement form { get; }
    }

    public interface IHTMLCurrentStyle
    {
        string visibility { get; }
    }

    public interface IHTMLDOMNode
    {
        IHTMLDOMNode firstChild { get; }
        IHTMLDOMNode nextSibling { get; }
        IHTMLDOMNode previousSibling { get; }
    }

    public interface IHTMLDataTransfer
    {
        object getData(string p0);
    }

    public interface IHTMLDocument
    {
    }

    public interface IHTMLDocument2
    {
        IHTMLElement activeElement { get; }
        int alinkColor { get; set; }
        IHTMLElementCollection all { get; }
        int bgColor { get; set; }
        IHTMLElement body { get; }
        string charset { get; set; }
        string cookie { get; set; }
        IHTMLElement createElement(string p0);
        string defaultCharset { get; }
        string domain { get; set; }
        IHTMLElement elementFromPoint(int p0, int p1);
        void execCommand(string p0, bool p1, object p2);
        int fgColor { get; set; }
        IHTMLElementCollection forms { get; }
        IHTMLElementCollection images { get; }
        int linkColor { get; set; }
        IHTMLElementCollection links { get; }
        IHTMLWindow2 parentWindow { get; }
        string readyState { get; }
        string title { get; set; }
        string url { get; set; }
        int vlinkColor { get; set; }
        void write(string p0);
    }

    public interface IHTMLDocument3
    {
        void attachEvent(string p0, object p1);
        void detachEvent(string p0, object p1);
        string dir { get; set; }
        IHTMLElement documentElement { get; }
        IHTMLElement getElementById(string p0);
        IHTMLElementCollection getElementsByTagName(string p0);
    }

    public interface IHTMLDocument4
    {
        void focus();
        bool hasFocus();
    }

    public interface IHTMLDocument5
    {
    }

    public interface IHTMLElement
    {
        IHTMLElement Element { get; }
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
        object getAttribute(string strAttributeName, int lFlags = 0);
        bool removeAttribute(string strAttributeName, int lFlags = 1);
        void scrollIntoView(object varargStart);
        bool contains(IHTMLElement pChild);
        void insertAdjacentHTML(string where, string html);
        void insertAdjacentText(string where, string text);
        void click();
        string toString();
        string className { get; set; }
        string id { get; set; }
        string tagName { get; }
        IHTMLElement parentElement { get; }
        IHTMLStyle style { get; }
        object onhelp { get; set; }
        object onclick { get; set; }
        object ondblclick { get; set; }
        object onkeydown { get; set; }
        object onkeyup { get; set; }
        object onkeypress { get; set; }
        object onmouseout { get; set; }
        object onmouseover { get; set; }
        object onmousemove { get; set; }
        object onmousedown { get; set; }
        object onmouseup { get; set; }
        object document { get; }
        string title { get; set; }
        string language { get; set; }
        object onselectstart { get; set; }
        int sourceIndex { get; }
        object recordNumber { get; }
        string lang { get; set; }
        int offsetLeft { get; }
        int offsetTop { get; }
        int offsetWidth { get; }
        int offsetHeight { get; }
        IHTMLElement offsetParent { get; }
        string innerHTML { get; set; }
        string innerText { get; set; }
        string outerHTML { get; set; }
        string outerText { get; set; }
        IHTMLElement parentTextEdit { get; }
        bool isTextEdit { get; }
        IHTMLFiltersCollection filters { get; }
        object ondragstart { get; set; }
        object onbeforeupdate { get; set; }
        object onafterupdate { get; set; }
        object onerrorupdate { get; set; }
        object onrowexit { get; set; }
        object onrowenter { get; set; }
        object ondatasetchanged { get; set; }
        object ondataavailable { get; set; }
        object ondatasetcomplete { get; set; }
        object onfilterchange { get; set; }
        object children { get; }
        object all { get; }
    }

    public interface IHTMLElement2
    {
        void setCapture(bool containerCapture = true);
        void releaseCapture();
        string componentFromPoint(int x, int y);
        void doScroll(object component);
        IHTMLRectCollection getClientRects();
        IHTMLRect getBoundingClientRect();
        void setExpression(string propname, string expression, string language = "");
        object getExpression(string propname);
        bool removeExpression(string propname);
        void focus();
        void blur();
        void addFilter(object pUnk);
        void removeFilter(object pUnk);
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
        object createControlRange();
        void clearAttributes();
        void mergeAttributes(IHTMLElement mergeThis);
        IHTMLElement insertAdjacentElement(string where, IHTMLElement insertedElement);
        IHTMLElement applyElement(IHTMLElement apply, string where);
        string getAdjacentText(string where);
        string replaceAdjacentText(string where, string newText);
        int addBehavior(string bstrUrl, ref object pvarFactory);
        bool removeBehavior(int cookie);
        IHTMLElementCollection getElementsByTagName(string v);
        string scopeName { get; }
        object onlosecapture { get; set; }
        object onscroll { get; set; }
        object ondrag { get; set; }
        object ondragend { get; set; }
        object ondragenter { get; set; }
        object ondragover { get; set; }
        object ondragleave { get; set; }
        object ondrop { get; set; }
        object onbeforecut { get; set; }
        object oncut { get; set; }
        object onbeforecopy { get; set; }
        object oncopy { get; set; }
        object onbeforepaste { get; set; }
        object onpaste { get; set; }
        IHTMLCurrentStyle currentStyle { get; }
        object onpropertychange { get; set; }
        short tabIndex { get; set; }
        string accessKey { get; set; }
        object onblur { get; set; }
        object onfocus { get; set; }
        object onresize { get; set; }
        int clientHeight { get; }
        int clientWidth { get; }
        int clientTop { get; }
        int clientLeft { get; }
        object readyState { get; }
        object onreadystatechange { get; set; }
        object onrowsdelete { get; set; }
        object onrowsinserted { get; set; }
        object oncellchange { get; set; }
        string dir { get; set; }
        int scrollHeight { get; }
        int scrollWidth { get; }
        int scrollTop { get; set; }
        int scrollLeft { get; set; }
        object oncontextmenu { get; set; }
        bool canHaveChildren { get; }
        IHTMLStyle runtimeStyle { get; }
        object behaviorUrns { get; }
        string tagUrn { get; set; }
        object onbeforeeditfocus { get; set; }
        int readyStateValue { get; }
    }

    public interface IHTMLElement3
    {
        void mergeAttributes(IHTMLElement mergeThis, ref object pvarFlags);
        void setActive();
        bool FireEvent(string bstrEventName, ref object pvarEventObject);
        bool dragDrop();
        bool isMultiLine { get; }
        bool canHaveHTML { get; }
        object onlayoutcomplete { get; set; }
        object onpage { get; set; }
        bool inflateBlock { get; set; }
        object onbeforedeactivate { get; set; }
        string contentEditable { get; set; }
        bool isContentEditable { get; }
        bool hideFocus { get; set; }
        bool disabled { get; set; }
        bool isDisabled { get; }
        object onmove { get; set; }
        object oncontrolselect { get; set; }
        object onresizestart { get; set; }
        object onresizeend { get; set; }
        object onmovestart { get; set; }
        object onmoveend { get; set; }
        object onmouseenter { get; set; }
        object onmouseleave { get; set; }
        object onactivate { get; set; }
        object ondeactivate { get; set; }
        int glyphMode { get; }
    }

    public interface IHTMLElementCollection
    {
        object item(int p0, int p1);
        int length { get; }
    }

    public interface IHTMLEmbedElement
    {
        string hidden { get; set; }
        string palette { get; }
        string pluginspage { get; }
        string src { get; set; }
        string units { get; set; }
        string name { get; set; }
        object width { get; set; }
        object height { get; set; }
    }

    public interface IHTMLEventObj
    {
        bool altKey { get; }
        int button { get; }
        bool cancelBubble { get; set; }
        int clientX { get; }
        int clientY { get; }
        bool ctrlKey { get; }
        IHTMLElement fromElement { get; }
        int keyCode { get; }
        int offsetX { get; }
        int offsetY { get; }
        bool returnValue { get; set; }
        bool shiftKey { get; }
        IHTMLElement srcElement { get; }
        IHTMLElement toElement { get; }
        string type { get; }
        int x { get; }
        int y { get; }
    }

    public interface IHTMLEventObj2
    {
        string propertyName { get; }
    }

    public interface IHTMLEventObj3
    {
    }

    public interface IHTMLEventObj4
    {
        int wheelDelta { get; }
    }

    public interface IHTMLFiltersCollection
    {
    }

    public interface IHTMLFormElement
    {
        void submit();
        void reset();
        System.Collections.IEnumerator GetEnumerator();
        object item(object name, object index);
        object tags(object tagName);
        string action { get; set; }
        string dir { get; set; }
        string encoding { get; set; }
        string method { get; set; }
        object elements { get; }
        string target { get; set; }
        string name { get; set; }
        object onsubmit { get; set; }
        object onreset { get; set; }
        int length { get; set; }
    }

    public interface IHTMLFormElement2
    {
    }

    public interface IHTMLFormElement3
    {
    }

    public interface IHTMLFrameBase
    {
        object border { get; }
        string frameBorder { get; set; }
        object frameSpacing { get; }
        object marginHeight { get; }
        object marginWidth { get; }
        string name { get; set; }
        bool noResize { get; set; }
        string scrolling { get; set; }
        string src { get; set; }
    }

    public interface IHTMLFrameSetElement
    {
        string rows { get; set; }
        string cols { get; set; }
        object border { get; set; }
        object borderColor { get; set; }
        string frameBorder { get; set; }
        object frameSpacing { get; set; }
        string name { get; set; }
        object onload { get; set; }
        object onunload { get; set; }
        object onbeforeunload { get; set; }
    }

    public interface IHTMLImgElement
    {
        bool isMap { get; set; }
        string useMap { get; set; }
        string mimeType { get; }
        string fileSize { get; }
        string fileCreatedDate { get; }
        string fileModifiedDate { get; }
        string fileUpdatedDate { get; }
        string protocol { get; }
        string href { get; }
        string nameProp { get; }
        object border { get; set; }
        int vspace { get; set; }
        int hspace { get; set; }
        string alt { get; set; }
        string src { get; set; }
        string lowsrc { get; set; }
        string vrml { get; set; }
        string dynsrc { get; set; }
        string readyState { get; }
        bool complete { get; }
        object loop { get; set; }
        string align { get; set; }
        object onload { get; set; }
        object onerror { get; set; }
        object onabort { get; set; }
        string name { get; set; }
        int width { get; set; }
        int height { get; set; }
        string Start { get; set; }
    }

    public interface IHTMLImgElement2
    {
    }

    public interface IHTMLInputElement
    {
        IHTMLInputElement Element { get; }
        void select();
        IHTMLTxtRange createTextRange();
        string type { get; set; }
        string value { get; set; }
        string name { get; set; }
        bool status { get; set; }
        bool disabled { get; set; }
        IHTMLFormElement form { get; }
        int size { get; set; }
        int maxLength { get; set; }
        object onchange { get; set; }
        object onselect { get; set; }
        string defaultValue { get; set; }
        bool readOnly { get; set; }
        bool indeterminate { get; set; }
        bool defaultChecked { get; set; }
        bool @checked { get; set; }
        object border { get; set; }
        int vspace { get; set; }
        int hspace { get; set; }
        string alt { get; set; }
        string src { get; set; }
        string lowsrc { get; set; }
        string vrml { get; set; }
        string dynsrc { get; set; }
        string readyState { get; }
        bool complete { get; }
        object loop { get; set; }
        string align { get; set; }
        object onload { get; set; }
        object onerror { get; set; }
        object onabort { get; set; }
        int width { get; set; }
        int height { get; set; }
        string Start { get; set; }
    }

    public interface IHTMLInputElement2
    {
        IHTMLInputElement2 Element { get; }
        string accept { get; set; }
        string useMap { get; set; }
    }

    public interface IHTMLMapElement
    {
        IHTMLAreasCollection areas { get; }
        string name { get; set; }
    }

    public interface IHTMLObjectElement
    {
        object @object { get; }
        string classid { get; }
        string data { get; }
        object recordset { get; set; }
        string align { get; set; }
        string name { get; set; }
        string codeBase { get; set; }
        string codeType { get; set; }
        string code { get; set; }
        string BaseHref { get; }
        string type { get; set; }
        IHTMLFormElement form { get; }
        object width { get; set; }
        object height { get; set; }
        int readyState { get; }
        object onreadystatechange { get; set; }
        object onerror { get; set; }
        string altHtml { get; set; }
        int vspace { get; set; }
        int hspace { get; set; }
    }

    public interface IHTMLObjectElement3
    {
        string useMap { get; }
    }

    public interface IHTMLOptionElement
    {
        int index { get; }
        bool selected { get; set; }
        string text { get; set; }
        string value { get; set; }
    }

    [Guid("3050f666-98b5-11cf-bb82-00aa00bdce0b")]
    public interface IHTMLPopup
    {
    }

    public interface IHTMLRect
    {
        int bottom { get; }
        int left { get; }
        int right { get; }
        int top { get; }
    }

    public interface IHTMLRectCollection
    {
    }

    public interface IHTMLSelectElement
    {
        void add(IHTMLElement element, object before);
        void remove(int index = -1);
        IEnumerator GetEnumerator();
        object item(object name, object index);
        object tags(object tagName);
        int size { get; set; }
        bool multiple { get; set; }
        string name { get; set; }
        object options { get; }
        object onchange { get; set; }
        int selectedIndex { get; set; }
        string type { get; }
        string value { get; set; }
        bool disabled { get; set; }
        IHTMLFormElement form { get; }
        int length { get; set; }
    }

    public interface IHTMLSelectElement2
    {
    }

    public interface IHTMLStyle
    {
        string cssText { get; set; }
        string visibility { get; set; }
    }

    public interface IHTMLTable
    {
        string align { get; set; }
        string background { get; set; }
        int bgColor { get; set; }
        string border { get; set; }
        int borderColor { get; set; }
        string cellPadding { get; set; }
        string cellSpacing { get; set; }
        int cols { get; }
        string height { get; set; }
        IHTMLElementCollection rows { get; }
        string width { get; set; }
    }

    public interface IHTMLTable2
    {
        IHTMLElementCollection cells { get; }
    }

    public interface IHTMLTable3
    {
    }

    public interface IHTMLTableCell
    {
        string align { get; set; }
        string background { get; set; }
        int bgColor { get; set; }
        int borderColor { get; set; }
        int cellIndex { get; }
        int colSpan { get; set; }
        string height { get; set; }
        bool noWrap { get; set; }
        int rowSpan { get; set; }
        string vAlign { get; set; }
        string width { get; set; }
    }

    public interface IHTMLTableCell2
    {
    }

    public interface IHTMLTableRow
    {
        string align { get; set; }
        int bgColor { get; set; }
        int borderColor { get; set; }
        IHTMLElementCollection cells { get; }
        int rowIndex { get; }
        int sectionRowIndex { get; }
        string vAlign { get; set; }
    }

    public interface IHTMLTableRow2
    {
        string height { get; set; }
    }

    public interface IHTMLTableRow3
    {
    }

    public interface IHTMLTextAreaElement
    {
        int cols { get; set; }
        string defaultValue { get; set; }
        object form { get; }
        string name { get; set; }
        bool readOnly { get; set; }
        int rows { get; set; }
        string value { get; set; }
        string wrap { get; set; }
    }

    public interface IHTMLTxtRange
    {
    }

    public interface IHTMLWindow2
    {
        void alert(string p0);
        void blur();
        void close();
        bool closed { get; }
        bool confirm(string p0);
        void execScript(string p0, string p1);
        void focus();
        void moveTo(int p0, int p1);
        string name { get; set; }
        void navigate(string p0);
        object prompt(string p0, string p1);
        void resizeTo(int p0, int p1);
        void scrollTo(int p0, int p1);
        string status { get; set; }
        IHTMLEventObj @event { get; }
    }

    public interface IHTMLWindow3
    {
        IHTMLDataTransfer clipboardData { get; }
        int screenLeft { get; }
        int screenTop { get; }
    }
}
