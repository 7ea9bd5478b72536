/*
 * Reads the visible text of a WPF ContentControl named by an ObjectUri by collecting the Text of
 * every TextBlock among its visual descendants. The results are returned as an array in the order
 * TreeHelper enumerates them, and an unresolved uri throws ArgumentNullException.
 */
using Torrovio.Remoting;
using RaltaRix.Adapters.DotNet.Interfaces.WPF;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WPF.Utilities;
using RaltaRix.Virtual.Interfaces;
using System;
using System.Linq;
using System.Windows.Controls;


namespace RaltaRix.Translators.DotNet.WPF
{
	public class WPFContentControlTranslator : WPFFrameworkElementTranslator, IWPFContentControl
	{
		#region Constructor/Destructor
		public WPFContentControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
		{
		}
		#endregion

		#region IWPFContentControl Members

		public virtual string[] GetContent(ref ObjectUri o)
		{
			var contentControl = GetUIElement<System.Windows.Controls.ContentControl>(o);
			if (contentControl == null)
				throw new ArgumentNullException("o");

			// Materializing the descendants once lets the count and the indexed reads below use
			// the same snapshot.
			var visualChildren = TreeHelper.GetVisualDescendants<TextBlock>(contentControl).ToList();
			var count = visualChildren.Count();

			var content = new string[count];
			for (int i = 0; i < count; i++)
			{
				TextBlock child = visualChildren.ElementAt(i);
				// A null entry yields an empty string, so the array length always equals the
				// number of descendants found.
				content[i] = child == null ? string.Empty : child.Text;
			}

			return content;
		}
		#endregion
	}
}
