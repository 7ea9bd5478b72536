// The elements of the document with the given tag name, frames whose source is a javascript: URL left out
// (HtmlDocument.GetFrames runs it when the adapter ignores JavaScript frames). Returned as an array of one
// item, the array of the elements, both as SAFEARRAYs (Scripting.Dictionary.Items()), which the caller
// receives as object[].
function RaltaRixGetElementsByTag(tagName)
{
	var elements = new ActiveXObject("Scripting.Dictionary");
	var all = document.getElementsByTagName(tagName);
	for (var i = 0; i < all.length; i++)
	{
		if (!/^\s*javascript:/i.test(all[i].src || ""))
			elements.Add(elements.Count, all[i]);
	}
	var result = new ActiveXObject("Scripting.Dictionary");
	result.Add(0, elements.Items());
	return result.Items();
}
