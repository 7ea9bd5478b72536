/*
 * Defines the enumerations used by the web adapters: a three-way horizontal alignment and two sets
 * of HTML event names. Each event member carries a Description whose first part is the member name
 * with "on" prefixed. HtmlEvent2 is the narrower set used by HtmlEvent2List. Both event enums name
 * a TypeConverter, so TypeDescriptor-based conversion to and from text goes through
 * HtmlEventConverter and HtmlEvent2Converter instead of the default enum converter.
 */
using RaltaRix.Automation;
using System.ComponentModel;
using Torrovio.RaltaRix;
using Torrovio.UIAutomation;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.WebBase
{
	/// <summary>
	/// Shares its name with System.Windows.Forms.HorizontalAlignment, which this file imports.
	/// Inside this namespace the local type wins, but code importing both namespaces must qualify
	/// the name.
	/// </summary>
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	/// <summary>
	/// Enumeration of allowable HTML event names
	/// </summary>
	[TypeConverter(typeof(HtmlEventConverter))]
	public enum HtmlEvent
	{
		/// <summary>
		/// Members are numbered by declaration order from 0, so abort is 0 and click is 17.
		/// Inserting a member shifts every later value.
		/// </summary>
		[Description("onabort")]
		abort,

		/// <summary>
		/// Text after the dash in a Description is a note on browser support, such as IE only or
		/// Unsupported. The part before the dash is the handler name.
		/// </summary>
		[Description("onactivate - IE only")]
		activate,
		
		[Description("onafterprint - Unsupported")]
		afterprint,
		
		[Description("onafterupdate - Unsupported")]
		afterupdate,

		[Description("onbeforeactivate - IE only")]
		beforeactivate,

		[Description("onbeforecopy - IE only")]
		beforecopy,

		[Description("onbeforecut - IE only")]
		beforecut,
		
		[Description("onbeforedeactivate - Unsupported")]
		beforedeactivate,
		
		[Description("onbeforeeditfocus - Unsupported")]
		beforeeditfocus,
		
		[Description("onbeforepaste - IE only")]
		beforepaste,
		
		[Description("onbeforeprint - Unsupported")]
		beforeprint,
		
		[Description("onbeforeunload - Unsupported")]
		beforeunload,
		
		[Description("onbeforeupdate - Unsupported")]
		beforeupdate,
		
		[Description("onblur")]
		blur,
		
		[Description("onbounce - Unsupported")]
		bounce,
		
		[Description("oncellchange - Unsupported")]
		cellchange,
		
		[Description("onchange")]
		change,
		
		[Description("onclick")]
		click,
		
		[Description("oncontextmenu")]
		contextmenu,
		
		[Description("oncontrolselect - Unsupported")]
		controlselect,
		
		[Description("oncopy")]
		copy,
		
		[Description("oncut")]
		cut,

		[Description("ondataavailable - Unsupported")]
		dataavailable,

		[Description("ondatasetchanged - Unsupported")]
		datasetchanged,

		[Description("ondatasetcomplete - Unsupported")]
		datasetcomplete,

		[Description("ondblclick")]
		dblclick,

		[Description("ondeactivate - IE only")]
		deactivate,

		[Description("ondrag")]
		drag,

		[Description("ondragend")]
		dragend,

		[Description("ondragenter")]
		dragenter,

		[Description("ondragleave")]
		dragleave,

		[Description("ondragover")]
		dragover,

		[Description("ondragstart")]
		dragstart,

		[Description("ondrop")]
		drop,
		
		[Description("onerror")]
		error,
		
		[Description("onerrorupdate - Unsupported")]
		errorupdate,
		
		[Description("onfilterchange - Unsupported")]
		filterchange,
		
		[Description("onfinish - Unsupported")]
		finish,
		
		[Description("onfocus")]
		focus,
		
		/// <summary>
		/// focusin and focusout carry a Firefox note here but appear without it in HtmlEvent2.
		/// </summary>
		[Description("onfocusin - Not supported in Firefox")]
		focusin,
		
		[Description("onfocusout - Not supported in Firefox")]
		focusout,

		[Description("ongotpointercapture")]
		gotpointercapture,

		[Description("onhelp - IE only")]
		help,
		
		[Description("oninput")]
		input,
		
		[Description("onkeydown")]
		keydown,

		[Description("onkeypress")]
		keypress,

		[Description("onkeyup")]
		keyup,
		
		[Description("onlayoutcomplete - Unsupported")]
		layoutcomplete,

		[Description("onload")]
		load,

		[Description("onlosecapture - Unsupported")]
		losecapture,

		[Description("onlostpointercapture")]
		lostpointercapture,

		[Description("onmousedown")]
		mousedown,

		[Description("onmouseenter")]
		mouseenter,

		[Description("onmouseleave")]
		mouseleave,

		[Description("onmousemove")]
		mousemove,

		[Description("onmouseout")]
		mouseout,

		[Description("onmouseover")]
		mouseover,

		[Description("onmouseup")]
		mouseup,
		
		/// <summary>
		/// mousewheel is the only mouse event marked Unsupported, and it is absent from HtmlEvent2.
		/// </summary>
		[Description("onmousewheel - Unsupported")]
		mousewheel,
		
		[Description("onmove - Unsupported")]
		move,
		
		[Description("onmoveend - Unsupported")]
		moveend,
		
		[Description("onmovestart - Unsupported")]
		movestart,
		
		[Description("onpaste")]
		paste,

		[Description("onpointercancel")]
		pointercancel,

		[Description("onpointerdown")]
		pointerdown,

		[Description("onpointerenter")]
		pointerenter,

		[Description("onpointerleave")]
		pointerleave,

		[Description("onpointermove")]
		pointermove,

		[Description("onpointerout")]
		pointerout,

		[Description("onpointerover")]
		pointerover,

		[Description("onpointerup")]
		pointerup,
		
		[Description("onpropertychange - Unsupported")]
		propertychange,
		
		[Description("onreadystatechange - IE only")]
		readystatechange,
		
		[Description("onreset")]
		reset,
		
		[Description("onresize")]
		resize,
		
		[Description("onresizeend - Unsupported")]
		resizeend,
		
		[Description("onresizestart - Unsupported")]
		resizestart,
		
		[Description("onrowenter - Unsupported")]
		rowenter,
		
		[Description("onrowexit - Unsupported")]
		rowexit,
		
		[Description("onrowsdelete - Unsupported")]
		rowsdelete,
		
		[Description("onrowsinserted - Unsupported")]
		rowsinserted,
		
		[Description("onscroll")]
		scroll,
		
		[Description("onselect")]
		select,
		
		[Description("onselectionchange - Unsupported")]
		selectionchange,
		
		[Description("onselectstart - IE only")]
		selectstart,
		
		[Description("onstart - Unsupported")]
		start,
		
		[Description("onstop - Unsupported")]
		stop,
		
		[Description("onsubmit")]
		submit,
		
		[Description("onunload")]
		unload,
		
		/// <summary>
		/// unknown is the last member, so it holds the highest value in this enum.
		/// </summary>
		[Description("onunknown - Unsupported")]
		unknown
	}

	/// <summary>
	/// Enumeration of allowable HTML event names used in HtmlEvent2List.
	/// </summary>
	[TypeConverter(typeof(HtmlEvent2Converter))]
	public enum HtmlEvent2
	{
		/// <summary>
		/// Keeps the HtmlEvent members whose Description has no note, drops those marked IE only or
		/// Unsupported, and keeps focusin and focusout. Numbering is separate from HtmlEvent: abort
		/// is 0 and click is 4.
		/// </summary>
		[Description("onabort")]
		abort,
		/// <summary>
		/// auxclick is the only member with no counterpart in HtmlEvent.
		/// </summary>
		[Description("onauxclick")]
		auxclick,
		[Description("onblur")]
		blur,
		[Description("onchange")]
		change,
		[Description("onclick")]
		click,
		[Description("oncontextmenu")]
		contextmenu,
		[Description("oncopy")]
		copy,
		[Description("oncut")]
		cut,
		[Description("ondblclick")]
		dblclick,
		[Description("ondrag")]
		drag,
		[Description("ondragend")]
		dragend,
		[Description("ondragenter")]
		dragenter,
		[Description("ondragleave")]
		dragleave,
		[Description("ondragover")]
		dragover,
		[Description("ondragstart")]
		dragstart,
		[Description("ondrop")]
		drop,
		[Description("onerror")]
		error,
		[Description("onfocus")]
		focus,
		[Description("onfocusin")]
		focusin,
		[Description("onfocusout")]
		focusout,
		[Description("ongotpointercapture")]
		gotpointercapture,
		[Description("oninput")]
		input,
		[Description("onkeydown")]
		keydown,
		[Description("onkeypress")]
		keypress,
		[Description("onkeyup")]
		keyup,

		/// <summary>
		/// Same-named members have different values in the two enums, for example load is 25 here.
		/// Map between the enums by name, not by casting the number.
		/// </summary>
		[Description("onload")]
		load,

		[Description("onlostpointercapture")]
		lostpointercapture,

		[Description("onmousedown")]
		mousedown,

		[Description("onmouseenter")]
		mouseenter,

		[Description("onmouseleave")]
		mouseleave,

		[Description("onmousemove")]
		mousemove,

		[Description("onmouseout")]
		mouseout,

		[Description("onmouseover")]
		mouseover,

		[Description("onmouseup")]
		mouseup,

		[Description("onpaste")]
		paste,

		[Description("onpointercancel")]
		pointercancel,

		[Description("onpointerdown")]
		pointerdown,

		[Description("onpointerenter")]
		pointerenter,

		[Description("onpointerleave")]
		pointerleave,

		[Description("onpointermove")]
		pointermove,

		[Description("onpointerout")]
		pointerout,

		[Description("onpointerover")]
		pointerover,

		[Description("onpointerup")]
		pointerup,
		[Description("onreset")]
		reset,
		[Description("onresize")]
		resize,
		[Description("onscroll")]
		scroll,

		[Description("onselect")]
		select,

		[Description("onsubmit")]
		submit,
		/// <summary>
		/// unload is the last member at value 48, so the enum has 49 members.
		/// </summary>
		[Description("onunload")]
		unload
	}
}
