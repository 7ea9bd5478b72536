/*
 * Map target that finds the page element using this map and borrows its on-screen rectangle.
 * Initialize requires an IVirtualHtmlMapElement among the controls. UseMapElement builds "#" plus
 * the uppercased map name and compares it, ignoring case, with the usemap of IMG, then INPUT, then
 * OBJECT elements, stopping at the first match. Only a found element is cached; a null name or no
 * match leaves the field null, so the search runs again on the next access. Rectangle falls back
 * to the base when nothing uses the map.
 */
using RaltaRix.Adapters.Virtual;
using System.ComponentModel;
using RaltaRix.Utility;
using Torrovio.RaltaRix;
using RaltaRix.Virtual.Web.Interfaces;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlMapElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	
	public class VirtualHtmlMapElementTarget : VirtualHtmlElementTarget
	{
		#region ITarget Members

		#region Properties

		public override string VirtualClassName
		{
			get{return "HTMLMapElement";}
		}

		#endregion

		#endregion
	
		#region Attributes

		/// <summary>
		/// Set by Initialize; unlike other targets it is read without a disposal check.
		/// </summary>
		IVirtualHtmlMapElement mNativeMapElement = null;
		/// <summary>
		/// Cache for the first matching element; null means not yet found.
		/// </summary>
		VirtualHtmlElementTarget mUseMapElement = null;

		#endregion

		#region properties

		public IVirtualHtmlMapElement NativeMapElement
		{
			get{return mNativeMapElement;}
		}
		
		public VirtualHtmlElementTarget UseMapElement
		{
			get
			{
				if(mUseMapElement == null)
				{
					string id = NativeMapElement.GetHtmlName(ref mObjectId);

					if(id == null)
						return null;

					// For example, map name "nav" gives "#NAV", which matches usemap "#Nav"
					// because both sides are uppercased.
					string useMap = $"#{id.ToUpper()}";

					// check images
					VirtualHtmlElementTargetCollection images = Document.GetElementsByTagName("IMG");
					foreach(VirtualHtmlElementTarget i in images)
					{
						// Only image targets are checked, because the UseMap property needs that
						// type.
						if(i is VirtualHtmlImageElementTarget)
						{
							string map = ((VirtualHtmlImageElementTarget)i).UseMap;

							if(map != null && map.ToUpper() == useMap)
							{
								mUseMapElement = i;
								break;
							}
						}
					}
					
					// check input elements
					if(mUseMapElement == null)
					{
						VirtualHtmlElementTargetCollection inputs = Document.GetElementsByTagName("INPUT");
						foreach(VirtualHtmlElementTarget i in inputs)
						{
							if(i is VirtualHtmlInputElementTarget)
							{
								string map = ((VirtualHtmlInputElementTarget)i).UseMap;
							
								if(map != null && map.ToUpper() == useMap)
								{
									mUseMapElement = i;
									break;
								}
							}
						}
					}

					// check object elements
					if(mUseMapElement == null)
					{
						VirtualHtmlElementTargetCollection objects = Document.GetElementsByTagName("OBJECT");
						foreach(VirtualHtmlElementTarget i in objects)
						{
							if(i is IHtmlObjectElementTarget)
							{
								string map = ((IHtmlObjectElementTarget)i).UseMap;
							
								if(map != null && map.ToUpper() == useMap)
								{
									mUseMapElement = i;
									break;
								}
							}
						}
					}
				}

				return mUseMapElement;
			}
		}

		public override System.Drawing.Rectangle Rectangle
		{
			get
			{
				// Uses the bounds of the image, input or object that shows the map; otherwise the
				// base's own bounds.
				if(UseMapElement != null)
					return UseMapElement.Rectangle;

				return base.Rectangle;
			}
		}

		#endregion

		#region IInitializable Members

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			//get the map element
			foreach(object control in virtualControls)
			{
				if(control is IVirtualHtmlMapElement)
				{
					mNativeMapElement = (IVirtualHtmlMapElement)control;
					break;
				}
			}

			if(mNativeMapElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlMapElement not found in virtualControls list");

			base.Initialize(uri, virtualControls, container);
		}

		#endregion
	}
}
