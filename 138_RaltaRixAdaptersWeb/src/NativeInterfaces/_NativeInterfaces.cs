/*
 * Declares three COM event interfaces from the MSHTML library so managed code can receive events
 * raised by an image input, a text input and a label element. Each interface is dispatch-only, so
 * the event source calls it through IDispatch, and the CLR maps every call to a method by its
 * DispId, not by its name or its position. A managed class that implements one of these interfaces
 * is the object the event source calls back, and it must supply every member, even ones it leaves
 * empty. The three lists share most entries; text inputs add change and select events, and labels
 * have no load, error or abort events.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Web.NativeInterfaces
{
	/// <summary>
	/// The Guid is required by ComImport and names the dispinterface being imported. Because
	/// InterfaceIsIDispatch is set, there is no vtable layout to keep, so reordering members is
	/// harmless. FHidden only hides the type in type-library views and does not change how calls
	/// arrive.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden), Guid("3050f61b-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface DHTMLInputImageEvents2
	{
		/// <summary>
		/// Every DispId here has to equal the number the source assigns to the event, because
		/// incoming Invoke calls carry only that number. A wrong or duplicated value routes the
		/// event to the wrong method or to none.
		/// </summary>
		[DispId(-2147418102)]
		bool onhelp(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// Methods declared as bool pass their result back to the event source as the Invoke return
		/// value, while void ones return nothing. A sink's signature must keep the same return
		/// type, or the member no longer implements this interface.
		/// </summary>
		[DispId(-600)]
		bool onclick(mshtml.IHTMLEventObj evtObj);
		[DispId(-601)]
		bool ondblclick(mshtml.IHTMLEventObj evtObj);
		[DispId(-603)]
		bool onkeypress(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// Keydown and keyup return void although keypress returns bool, so only keypress hands a
		/// value back to the source among these three.
		/// </summary>
		[DispId(-602)]
		void onkeydown(mshtml.IHTMLEventObj evtObj);
		[DispId(-604)]
		void onkeyup(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418103)]
		void onmouseout(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418104)]
		void onmouseover(mshtml.IHTMLEventObj evtObj);
		[DispId(-606)]
		void onmousemove(mshtml.IHTMLEventObj evtObj);
		[DispId(-605)]
		void onmousedown(mshtml.IHTMLEventObj evtObj);
		[DispId(-607)]
		void onmouseup(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// The large negative DispIds and the small positive ones are used the same way: each is
		/// only an exact key that must be matched, and mixing both ranges in one interface is
		/// allowed.
		/// </summary>
		[DispId(-2147418100)]
		bool onselectstart(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418095)]
		void onfilterchange(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418101)]
		bool ondragstart(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418108)]
		bool onbeforeupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418107)]
		void onafterupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418099)]
		bool onerrorupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418106)]
		bool onrowexit(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418105)]
		void onrowenter(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418098)]
		void ondatasetchanged(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418097)]
		void ondataavailable(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418096)]
		void ondatasetcomplete(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418094)]
		void onlosecapture(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418093)]
		void onpropertychange(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// Scroll and resize use positive DispIds that the text input and label interfaces repeat
		/// unchanged, so a single handler body can serve the same event on all three element kinds.
		/// </summary>
		[DispId(1014)]
		void onscroll(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418111)]
		void onfocus(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418112)]
		void onblur(mshtml.IHTMLEventObj evtObj);
		[DispId(1016)]
		void onresize(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418092)]
		bool ondrag(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418091)]
		void ondragend(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418090)]
		bool ondragenter(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418089)]
		bool ondragover(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418088)]
		void ondragleave(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418087)]
		bool ondrop(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418083)]
		bool onbeforecut(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418086)]
		bool oncut(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418082)]
		bool onbeforecopy(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418085)]
		bool oncopy(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418081)]
		bool onbeforepaste(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418084)]
		bool onpaste(mshtml.IHTMLEventObj evtObj);
		[DispId(1023)]
		bool oncontextmenu(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418080)]
		void onrowsdelete(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418079)]
		void onrowsinserted(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418078)]
		void oncellchange(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// The members from here to onmousewheel appear with the same DispIds and return types in
		/// all three interfaces, so changing one copy without the others splits their behaviour.
		/// </summary>
		[DispId(-609)]
		void onreadystatechange(mshtml.IHTMLEventObj evtObj);
		[DispId(1030)]
		void onlayoutcomplete(mshtml.IHTMLEventObj evtObj);
		[DispId(1031)]
		void onpage(mshtml.IHTMLEventObj evtObj);
		[DispId(1042)]
		void onmouseenter(mshtml.IHTMLEventObj evtObj);
		[DispId(1043)]
		void onmouseleave(mshtml.IHTMLEventObj evtObj);
		[DispId(1044)]
		void onactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1045)]
		void ondeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1034)]
		bool onbeforedeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1047)]
		bool onbeforeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1048)]
		void onfocusin(mshtml.IHTMLEventObj evtObj);
		[DispId(1049)]
		void onfocusout(mshtml.IHTMLEventObj evtObj);
		[DispId(1035)]
		void onmove(mshtml.IHTMLEventObj evtObj);
		[DispId(1036)]
		bool oncontrolselect(mshtml.IHTMLEventObj evtObj);
		[DispId(1038)]
		bool onmovestart(mshtml.IHTMLEventObj evtObj);
		[DispId(1039)]
		void onmoveend(mshtml.IHTMLEventObj evtObj);
		[DispId(1040)]
		bool onresizestart(mshtml.IHTMLEventObj evtObj);
		[DispId(1041)]
		void onresizeend(mshtml.IHTMLEventObj evtObj);
		[DispId(1033)]
		bool onmousewheel(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// These three events use DispIds that appear only in this interface. The text input
		/// interface declares members with the same names under different DispIds, so the numbers
		/// cannot be copied between the two.
		/// </summary>
		[DispId(-2147412080)]
		void onload(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147412083)]
		void onerror(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147412084)]
		void onabort(mshtml.IHTMLEventObj evtObj);
	}

	/// <summary>
	/// The Guid here differs from the image interface, so a sink implementing this interface is not
	/// treated as implementing the image one, even though most members match by name and signature.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden), Guid("3050f618-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface DHTMLInputTextElementEvents2
	{
		/// <summary>
		/// The parameter is named pEvtObj here and evtObj in the other two interfaces. Dispatch
		/// goes by DispId, so the name has no effect on which method is called.
		/// </summary>
		[DispId(-2147418102)]
		bool onhelp(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-600)]
		bool onclick(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-601)]
		bool ondblclick(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-603)]
		bool onkeypress(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-602)]
		void onkeydown(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-604)]
		void onkeyup(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418103)]
		void onmouseout(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418104)]
		void onmouseover(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-606)]
		void onmousemove(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-605)]
		void onmousedown(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-607)]
		void onmouseup(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418100)]
		bool onselectstart(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418095)]
		void onfilterchange(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418101)]
		bool ondragstart(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418108)]
		bool onbeforeupdate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418107)]
		void onafterupdate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418099)]
		bool onerrorupdate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418106)]
		bool onrowexit(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418105)]
		void onrowenter(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418098)]
		void ondatasetchanged(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418097)]
		void ondataavailable(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418096)]
		void ondatasetcomplete(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418094)]
		void onlosecapture(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418093)]
		void onpropertychange(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1014)]
		void onscroll(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418111)]
		void onfocus(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418112)]
		void onblur(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1016)]
		void onresize(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418092)]
		bool ondrag(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418091)]
		void ondragend(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418090)]
		bool ondragenter(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418089)]
		bool ondragover(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418088)]
		void ondragleave(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418087)]
		bool ondrop(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418083)]
		bool onbeforecut(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418086)]
		bool oncut(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418082)]
		bool onbeforecopy(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418085)]
		bool oncopy(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418081)]
		bool onbeforepaste(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418084)]
		bool onpaste(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1023)]
		bool oncontextmenu(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418080)]
		void onrowsdelete(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418079)]
		void onrowsinserted(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-2147418078)]
		void oncellchange(mshtml.IHTMLEventObj pEvtObj);
		[DispId(-609)]
		void onreadystatechange(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1030)]
		void onlayoutcomplete(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1031)]
		void onpage(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1042)]
		void onmouseenter(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1043)]
		void onmouseleave(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1044)]
		void onactivate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1045)]
		void ondeactivate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1034)]
		bool onbeforedeactivate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1047)]
		bool onbeforeactivate(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1048)]
		void onfocusin(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1049)]
		void onfocusout(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1035)]
		void onmove(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1036)]
		bool oncontrolselect(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1038)]
		bool onmovestart(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1039)]
		void onmoveend(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1040)]
		bool onresizestart(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1041)]
		void onresizeend(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1033)]
		bool onmousewheel(mshtml.IHTMLEventObj pEvtObj);
		/// <summary>
		/// Onchange returns bool, so a handler passes a value back to the source when the element's
		/// change event fires. This member and onselect exist only in this interface.
		/// </summary>
		[DispId(1001)]
		bool onchange(mshtml.IHTMLEventObj pEvtObj);
		/// <summary>
		/// Onselect returns void even though onselectstart above returns bool, so the two must keep
		/// different signatures in an implementing class.
		/// </summary>
		[DispId(1006)]
		void onselect(mshtml.IHTMLEventObj pEvtObj);
		/// <summary>
		/// Onload, onerror and onabort here carry DispIds 1003, 1002 and 1000. The image interface
		/// uses other values for the same names, so a class implementing both must keep each
		/// interface's mapping separate, for example with explicit interface implementations if the
		/// handlers should differ.
		/// </summary>
		[DispId(1003)]
		void onload(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1002)]
		void onerror(mshtml.IHTMLEventObj pEvtObj);
		[DispId(1000)]
		void onabort(mshtml.IHTMLEventObj pEvtObj);
	}

	/// <summary>
	/// The label interface lists the common event set with no load, error, abort, change or select
	/// members, so an implementing class needs only these members.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FHidden), Guid("3050f61c-98b5-11cf-bb82-00aa00bdce0b"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface DHTMLLabelEvents2
	{
		/// <summary>
		/// As in the other two interfaces, every DispId must match the source exactly. A class
		/// implementing this interface together with one of the others can share one public method
		/// for an entry with the same name and signature, since each interface maps that method to
		/// its own DispId.
		/// </summary>
		[DispId(-2147418102)]
		bool onhelp(mshtml.IHTMLEventObj evtObj);
		[DispId(-600)]
		bool onclick(mshtml.IHTMLEventObj evtObj);
		[DispId(-601)]
		bool ondblclick(mshtml.IHTMLEventObj evtObj);
		[DispId(-603)]
		bool onkeypress(mshtml.IHTMLEventObj evtObj);
		[DispId(-602)]
		void onkeydown(mshtml.IHTMLEventObj evtObj);
		[DispId(-604)]
		void onkeyup(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418103)]
		void onmouseout(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418104)]
		void onmouseover(mshtml.IHTMLEventObj evtObj);
		[DispId(-606)]
		void onmousemove(mshtml.IHTMLEventObj evtObj);
		[DispId(-605)]
		void onmousedown(mshtml.IHTMLEventObj evtObj);
		[DispId(-607)]
		void onmouseup(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418100)]
		bool onselectstart(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418095)]
		void onfilterchange(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418101)]
		bool ondragstart(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418108)]
		bool onbeforeupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418107)]
		void onafterupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418099)]
		bool onerrorupdate(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418106)]
		bool onrowexit(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418105)]
		void onrowenter(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418098)]
		void ondatasetchanged(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418097)]
		void ondataavailable(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418096)]
		void ondatasetcomplete(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418094)]
		void onlosecapture(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418093)]
		void onpropertychange(mshtml.IHTMLEventObj evtObj);
		[DispId(1014)]
		void onscroll(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418111)]
		void onfocus(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418112)]
		void onblur(mshtml.IHTMLEventObj evtObj);
		[DispId(1016)]
		void onresize(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418092)]
		bool ondrag(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418091)]
		void ondragend(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418090)]
		bool ondragenter(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418089)]
		bool ondragover(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418088)]
		void ondragleave(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418087)]
		bool ondrop(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418083)]
		bool onbeforecut(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418086)]
		bool oncut(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418082)]
		bool onbeforecopy(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418085)]
		bool oncopy(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418081)]
		bool onbeforepaste(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418084)]
		bool onpaste(mshtml.IHTMLEventObj evtObj);
		[DispId(1023)]
		bool oncontextmenu(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418080)]
		void onrowsdelete(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418079)]
		void onrowsinserted(mshtml.IHTMLEventObj evtObj);
		[DispId(-2147418078)]
		void oncellchange(mshtml.IHTMLEventObj evtObj);
		[DispId(-609)]
		void onreadystatechange(mshtml.IHTMLEventObj evtObj);
		[DispId(1030)]
		void onlayoutcomplete(mshtml.IHTMLEventObj evtObj);
		[DispId(1031)]
		void onpage(mshtml.IHTMLEventObj evtObj);
		[DispId(1042)]
		void onmouseenter(mshtml.IHTMLEventObj evtObj);
		[DispId(1043)]
		void onmouseleave(mshtml.IHTMLEventObj evtObj);
		[DispId(1044)]
		void onactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1045)]
		void ondeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1034)]
		bool onbeforedeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1047)]
		bool onbeforeactivate(mshtml.IHTMLEventObj evtObj);
		[DispId(1048)]
		void onfocusin(mshtml.IHTMLEventObj evtObj);
		[DispId(1049)]
		void onfocusout(mshtml.IHTMLEventObj evtObj);
		[DispId(1035)]
		void onmove(mshtml.IHTMLEventObj evtObj);
		[DispId(1036)]
		bool oncontrolselect(mshtml.IHTMLEventObj evtObj);
		[DispId(1038)]
		bool onmovestart(mshtml.IHTMLEventObj evtObj);
		[DispId(1039)]
		void onmoveend(mshtml.IHTMLEventObj evtObj);
		[DispId(1040)]
		bool onresizestart(mshtml.IHTMLEventObj evtObj);
		[DispId(1041)]
		void onresizeend(mshtml.IHTMLEventObj evtObj);
		/// <summary>
		/// Onmousewheel returns bool, like the other cancel-style entries such as onbeforeactivate
		/// and onresizestart. It is the last member, and a sink for labels must still implement
		/// every member listed above, because C# requires the whole interface.
		/// </summary>
		[DispId(1033)]
		bool onmousewheel(mshtml.IHTMLEventObj evtObj);
	}
}
