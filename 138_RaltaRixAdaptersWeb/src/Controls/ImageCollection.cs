using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.Collections;
using RaltaRix.Reflection;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents a collection of <see cref="Image">HTML form IMAGE controls</see> and/or
	/// <see cref="HtmlImageElement">HTML form IMAGE elements</see>.
	/// </summary>
	/// <seealso cref="BaseWebControlCollection"/>
	[ListType(typeof(Image))]
	public class ImageCollection : BaseWebControlCollection
	{

		/// <summary>
		/// Creates a new <see cref="ImageCollection"/> instance.
		/// </summary>
		/// <param name="elements"></param>
		public ImageCollection(HtmlElementCollection elements) : base(elements, null)
		{}

		
		/// <summary>
		/// Returns an Image for the item at the specified index.
		/// </summary>
		/// <param name="index">The index within the collection from which to retrieve the item.</param>
		/// <returns></returns>
		public new Image this[int index]
		{
			// A stored control that is not an Image throws InvalidCastException here.
			get { return (Image)GetControlAtIndex(index); }
		}
		
		/// <summary>
		/// Ensures the type of element being pushed.
		/// </summary>
		/// <param name="element">The <see cref="HtmlImageElement"/> being wrapped.</param>
		/// <param name="index">The index within the <see cref="HtmlElementCollection"/> of the element which is being wrapped.</param>
		protected override void VerifyElement(HtmlElement element, int index)
		{
			// Base checks run first. A null element fails the "is" test below and throws as well,
			// if the base lets it through.
			base.VerifyElement (element, index);

			if (!(element is HtmlImageElement))
				throw new BaseApplicationException(string.Format("Element at index {0} is not an HtmlImageElement.", index));
		}

		/// <summary>
		/// Ensures the type of control being pushed.
		/// </summary>
		/// <param name="control">The <see cref="Image"/> control to be added.</param>
		/// <param name="index">The collection index of the new control.</param>
		protected override void VerifyControl(WebControl control, int index)
		{
			// Controls follow the same order as elements: base rules first, then the Image type
			// check, with the index in the message.
			base.VerifyControl (control, index);

			if (!(control is Image))
				throw new BaseApplicationException(string.Format("Control at index {0} is not a {1}.", index, "Image"));
		}
	}
}
