/*
 * Represents a remote menu bar as a target that exposes its menu items. Items rediscovers the
 * child targets and keeps those that are menu item targets, AllItems walks each of them depth
 * first through VirtualMenuItem.AllItems, and GetTargets answers requests for menu items with that
 * flattened list. Initialize binds the IVirtualMenuBar interface, which none of these members
 * call.
 */
using System.ComponentModel;
using System.Drawing;
using Torrovio.Remoting;
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

using System.Windows.Forms;
using RaltaRix.Adapters.Virtual.VirtualControls;

using System.Collections; 
using System.Data.Common;
using RaltaRix.Extensions;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Summary description for VirtualMenuBar.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.MenuStrip))]
	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualMenuBarDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualMenuBar : VirtualControl , IPanelTarget
	{
		protected IVirtualMenuBar mVirtualMenuBar;

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			mVirtualMenuBar = (IVirtualMenuBar)GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}

		/// <summary>
		/// Collection of immediate child VirtualMenuItem objects.
		/// </summary>
		public IVirtualMenuItemTarget[] Items
		{
			get
			{
				List<IVirtualMenuItemTarget> items = new List<IVirtualMenuItemTarget>();
				// Running discovery before GetTargets makes each read reflect the current
				// children; VirtualMenuItem.Items does not do this.
				DiscoverTargets();

				foreach (ITarget target in GetTargets())
				{
					if (target is IVirtualMenuItemTarget)
					{
						items.Add(target as IVirtualMenuItemTarget);
					}
				}

				return items.ToArray();
			}
		}

		/// <summary>
		/// Collection of all child VirtualMenuItem objects (children, grandchildren, etc.).
		/// </summary>
		/// <value></value>
		public IVirtualMenuItemTarget[] AllItems
		{
			get
			{
				ArrayList allItems = new ArrayList();

				// The foreach casts each item to VirtualMenuItem, so an item target of another
				// class throws InvalidCastException. Order is depth first: item A with children A1
				// and A2, followed by item B, gives A, A1, A2, B.
				foreach (VirtualMenuItem child in Items)
				{
					allItems.Add(child);
					allItems.AddRange(child.AllItems);
				}

				return allItems.ToArray(typeof(IVirtualMenuItemTarget)) as IVirtualMenuItemTarget[];
			}
		}

		/// <summary>
		/// Retrieves references to all immediate contained target objects of the specified type.
		/// </summary>
		/// <param name="control"></param>
		/// <returns></returns>
		public override System.Collections.ICollection GetTargets(IControl control)
		{
			// Any request for VirtualMenuItem targets gets every nesting level, not only the
			// direct children.
			if (control is VirtualControls.VirtualMenuItem)
			{
				return AllItems;
			}

			return base.GetTargets(control);
		}
	}
}
