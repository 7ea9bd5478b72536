/*
 * Lets a remote caller open, close and query a WPF Expander identified by an ObjectUri. The
 * expanded and collapsed accessors all read or write the single IsExpanded property. Each resolves
 * the control first and throws ArgumentNullException when it cannot be found.
 */
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

using System;

using System.Windows.Controls;

using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WPF
{
    public class WPFExpanderTranslator : WPFFrameworkElementTranslator, IWPFExpander
	{
        #region Initialization
        public WPFExpanderTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{}
		#endregion
		#region VirtualTranslator Interface
		/// <summary>
		/// Accepts Expander and its subclasses; null or other types give false, and both type-name
		/// methods then return an empty string.
		/// </summary>
		public override bool Supports(object o)
		{
			if (o == null)
				return false;
			if (o is Expander)
				return true;
			return false;
		}
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.Interfaces.IWPFExpander, RaltaRix.Adapters.DotNet.Interfaces";
			return String.Empty;
		}
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.DotNet.WPF.Expander, RaltaRix.Adapters.DotNet";
			return String.Empty;
		}
		#endregion
		#region IWPFExpander Interface
		public virtual void SetExpanded(ref ObjectUri o, Boolean value)
		{
			Expander expander = GetUIElement<Expander>(o);
			if (expander == null)
				throw new ArgumentNullException("o");
			expander.IsExpanded = value;
		}
		/// <summary>
		/// Collapsed is the inverse of expanded: SetCollapsed(true) sets IsExpanded to false, and
		/// SetCollapsed(false) opens the expander.
		/// </summary>
		public virtual void SetCollapsed(ref ObjectUri o, Boolean value)
		{
			Expander expander = GetUIElement<Expander>(o);
			if (expander == null)
				throw new ArgumentNullException("o");
			expander.IsExpanded = !value;
		}
		public virtual Boolean GetExpanded(ref ObjectUri o)
		{
			Expander expander = GetUIElement<Expander>(o);
			if (expander == null)
				throw new ArgumentNullException("o");
			return expander.IsExpanded;
		}
		/// <summary>
		/// There is no separate collapsed state, so this is the negation of GetExpanded.
		/// </summary>
		public virtual Boolean GetCollapsed(ref ObjectUri o)
		{
			Expander expander = GetUIElement<Expander>(o);
			if (expander == null)
				throw new ArgumentNullException("o");
			return !expander.IsExpanded;
		}
		#endregion
	}
}
