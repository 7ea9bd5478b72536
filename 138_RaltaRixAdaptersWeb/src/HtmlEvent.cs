namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The DOM events of an HTML element by their handler names, as mshtml's attachEvent takes them
	/// (<c>onclick</c>); <see cref="unknown"/> stands for an event of another type.
	/// </summary>
	public enum HtmlEvent
	{
		unknown,
		onblur,
		onchange,
		onclick,
		oncontextmenu,
		oncopy,
		oncut,
		ondblclick,
		ondrag,
		ondragend,
		ondragenter,
		ondragleave,
		ondragover,
		ondragstart,
		ondrop,
		onfocus,
		onfocusin,
		onfocusout,
		onkeydown,
		onkeypress,
		onkeyup,
		onmousedown,
		onmouseenter,
		onmouseleave,
		onmousemove,
		onmouseout,
		onmouseover,
		onmouseup,
		onpaste,
		onpropertychange,
		onreadystatechange,
		onreset,
		onsubmit,
	}
}
